/*
 * Lists three handler kinds, numbered 0, 1 and 2 in declared order.
 */
namespace ServiceApp.Core.Interface
{
    /// <summary>
    /// Hander.
    /// </summary>
    public enum HANDLER
    {
        NUCLEUS_HANDLER,
        REVEAL_HANDLER,
        SERVICEBOX_HANDLER
    }
}
