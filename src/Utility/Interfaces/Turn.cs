/*
 * Defines a named turn with a start step and an end check.
 */
namespace Utility.Interfaces
{
    public interface Turn
    {
        string name { get; }
        DoStartTurnManager Start();
        bool CheckEnd();
    }
}
