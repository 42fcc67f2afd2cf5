/*
 * Names which table coordinate a range query addresses (row, column or one of three
 * specifications) and the shapes a matrix value can take, three of them with display descriptions.
 */
namespace Draveno.Cyrovel.Websbor.DalmeVia.Grammars.Runtime.Types
{
    public enum CoordSelector
    {
        //строка
        Row = 0,
        //графа
        Column,
        //спецификация 0
        Specific0,
        //спецификация 1
        Specific1,
        //спецификация 2
        Specific2
    }

    /// <summary>Тип "матрицы".
    /// </summary>
    public enum MatrixKind
    {
        [System.ComponentModel.Description("скалярный")]
        Scalar,
        [System.ComponentModel.Description("векторный")]
        Vector,
        [System.ComponentModel.Description("матричный")]
        Matrix,
        NoCollapsible
    }
}
