namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// The layers of the table screen, from the table itself up to the popups over it. Order
    /// tells which layer lies over which: a higher order is drawn over a lower one.
    /// </summary>
    public class TableScreenLayerType
    {
        public static readonly TableScreenLayerType Table = new TableScreenLayerType("Table", 0);
        public static readonly TableScreenLayerType Seats = new TableScreenLayerType("Seats", 1);
        public static readonly TableScreenLayerType Hud = new TableScreenLayerType("Hud", 2);
        public static readonly TableScreenLayerType Popups = new TableScreenLayerType("Popups", 3);

        private TableScreenLayerType(string name, int order)
        {
            this.name = name;
            this.order = order;
        }

        public string name { get; private set; }

        public int order { get; private set; }

        public bool IsAbove(TableScreenLayerType other)
        {
            return other != null && order > other.order;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
