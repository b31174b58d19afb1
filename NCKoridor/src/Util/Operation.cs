/*
 * Operations with fixed integer codes, where None (-1) means no operation.
 */
namespace NCKoridor.Util
{
    enum Operation
    {
        None = -1,
        Delete = 0,
        Rename = 1,
        Compare = 2,
        SetDefault = 3,
        Simplify = 4,
        AddToSylarel = 5,
        ChangeColor = 6
    }
}
