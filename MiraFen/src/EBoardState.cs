/*
 * Holds two state lists: BoardState, and DialogState, which TrialMode uses as its purchase state
 * machine.
 */
namespace MiraFen
{
    public enum BoardState
    {
        Init,
        Request,
        Waiting,
        ReceiveData,
        Display,
        Error
    }
    
    enum DialogState
    {
        Start,
        Querying,
        Finished,
        Purchasing,
        Error
    }
}
