namespace WPFExcelReport
{
    /// <summary>Running stock balance of one article, colour, spinning lot and dye lot.</summary>
    public class GBInventory
    {
        public string ARTICLE;
        public string COLOR;
        public string SPPART;
        public string FBPART;
        public double LASTWEI;

        public GBInventory(string month, string article, string color, string spPart, string fbPart, double lastWei, string status)
        {
            ARTICLE = article;
            COLOR = color;
            SPPART = spPart;
            FBPART = fbPart;
            LASTWEI = lastWei;
        }
    }

    /// <summary>A transaction code with its sign (+ adds, - removes) and label.</summary>
    public class TrisType
    {
        public string CODE;
        public string SIGN;
        public string LABEL;

        public TrisType(string code, string sign, string label)
        {
            CODE = code;
            SIGN = sign;
            LABEL = label;
        }
    }
}
