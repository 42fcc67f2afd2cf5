/*
 * A list of integer periods with no members beyond List<int>.
 */
using System.Collections.Generic;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types
{
    internal class PeriodList : List<int>
    {
    }
}
