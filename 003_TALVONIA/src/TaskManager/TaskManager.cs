/*
 * Declares an empty internal class with no members.
 */
using ZalreLin.Packets;

namespace TALVONIA.TaskManager
{
    class TaskManager
    {
        
    }
}
