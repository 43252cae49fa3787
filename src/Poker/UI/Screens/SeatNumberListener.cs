using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Base of the parts of a seat (chiclets, sit and tip buttons, badges...) that need to know
    /// which server seat they show and which SeatManager places them. The seat and manager come
    /// from the seat's SeatScript or TableAnchor (Initialize) or from a parent listener
    /// (OnNewSeatNumber, OnNewSeatManager).
    /// </summary>
    public abstract class SeatNumberListener : Behavior, ISeatDependent
    {
        /// <summary>
        /// -1 until a seat is given.
        /// </summary>
        public int assignedSeatNumber { get; private set; } = -1;

        public SeatManager assignedSeatManager { get; private set; }

        /// <summary>
        /// The manager is set first, so SetSeatNumber may already use it.
        /// </summary>
        public void Initialize(int seatNumber, SeatManager seatManager)
        {
            OnNewSeatManager(seatManager);
            OnNewSeatNumber(seatNumber);
        }

        public void OnNewSeatNumber(int seatNumber)
        {
            assignedSeatNumber = seatNumber;
            SetSeatNumber(seatNumber);
        }

        public void OnNewSeatManager(SeatManager seatManager)
        {
            assignedSeatManager = seatManager;
            SetSeatManager(seatManager);
        }

        /// <summary>
        /// The server seat number this part now shows.
        /// </summary>
        public abstract void SetSeatNumber(int seatNumber);

        /// <summary>
        /// Listeners that place themselves by the seat's position on screen override this; the
        /// manager is kept in assignedSeatManager either way.
        /// </summary>
        public virtual void SetSeatManager(SeatManager seatManager)
        {
            assignedSeatManager = seatManager;
        }
    }
}
