/*
 * Receives each block of cell values formulas read, with section and current-or-previous flag.
 */
using Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime
{
    public interface IGatherSource
    {
        void PutValues(int section, RawMatrix<double> matrix, bool current);
    }
}
