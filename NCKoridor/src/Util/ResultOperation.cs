/*
 * Converts between Operation values and their localized labels, treating each value's integer as
 * its index into the label array. Because of this, the order of the labels must match the
 * numbering of Operation.
 */
namespace NCKoridor.Util
{
    static class ResultOperation
    {
        
        static readonly string[] OperationNames =
        {
            MultiLang.ml.ml_string(80, "Sil"),
            MultiLang.ml.ml_string(15, "İsim Değiştir"),
            MultiLang.ml.ml_string(81, "Karşılaştır"),
            MultiLang.ml.ml_string(82, "Varsayılan Yap"),
            MultiLang.ml.ml_string(83, "Sadeleştir"),
            MultiLang.ml.ml_string(84, "Sylarel'e Aktar"),
            MultiLang.ml.ml_string(85, "Renk Değiştir")
        };

        internal static string OpToString(Operation op)
        {
            // An Operation whose integer falls outside 0 to 6 throws IndexOutOfRangeException.
            return OperationNames[(int)op];
        }

        internal static Operation StringToOperation(string val)
        {
            // Linear search with exact, case-sensitive comparison; text that matches no label
            // gives Operation.None.
            for (var i = 0; i < OperationNames.Length;++i)
            {
                if (OperationNames[i] == val)
                    return (Operation) i;
            }

            return Operation.None;
        }
    }
}
