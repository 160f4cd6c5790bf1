namespace EltaTo.AMS.Landarex.Control
{
    /// <summary>
    /// Represents a method of performing a requested player action.
    /// </summary>
    public interface IActionPerformer
    {
        /// <summary>
        /// Requests the object performs a player action.
        /// </summary>
        void PerformAction(ActionRequestMessage actionReqMsg);
    }
}
