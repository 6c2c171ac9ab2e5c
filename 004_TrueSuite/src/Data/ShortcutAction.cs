/*
 * Numbers four shortcut operations 0 to 3, starting with Delete.
 */
namespace TrueSuite.Data
{
    public enum ShortcutAction : uint
    {
        Delete = 0
        , Add
        , Update
        , ChangeDefaultCardID
    };
}
