using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.Notifications;

namespace Wellezo.Poker.Table.State
{
    /// <summary>
    /// The table was just joined (or rejoined): nothing is shown until the server's first table
    /// state arrives. That state fills the model, and the table moves on to PlayingState. Other
    /// table packets before it are dropped, since the table state covers them.
    /// </summary>
    public class TableSetupState : TableState
    {
        public const string StateName = "TableSetupState";

        public delegate void TableSetupStateHandler();

        /// <summary>
        /// A table setup began: the table is being joined.
        /// </summary>
        public static event TableSetupStateHandler TableSetupStateStart;

        /// <summary>
        /// The first table state arrived and the table is ready.
        /// </summary>
        public static event TableSetupStateHandler TableSetupStateComplete;

        /// <param name="tableData">The join data of the table, kept for the log; may be null.</param>
        public TableSetupState(TableStateMachine tableStateMachine, CheckableDictionary tableData)
            : base(tableStateMachine)
        {
            this.tableData = tableData;
            SetResponseHandler(TableStateCommand, OnFirstTableState);
        }

        public CheckableDictionary tableData { get; private set; }

        public override string name
        {
            get { return StateName; }
        }

        public override void OnEnter()
        {
            Singleton<Log>.instance.Channel(Channel, "TableSetupState entered, waiting for the table state, tableData={0}", tableData);
            if (TableSetupStateStart != null)
            {
                TableSetupStateStart();
            }
        }

        /// <summary>
        /// The model is filled while the machine is still in this state, so TableStateReceived
        /// listeners can tell a fresh table from a refresh. The events of the table state go out
        /// once PlayingState is current.
        /// </summary>
        private bool OnFirstTableState(string command, ISmartFoxPacket packet)
        {
            int previousUserSeat = table.userSeat;
            if (!ApplyTableState(command, packet))
            {
                return false;
            }
            if (TableSetupStateComplete != null)
            {
                TableSetupStateComplete();
            }
            tableStateMachine.RequestState(new PlayingState(tableStateMachine));
            FireTableStateEvents(previousUserSeat);
            return true;
        }
    }
}
