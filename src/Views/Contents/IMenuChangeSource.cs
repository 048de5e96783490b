/*
 * Subscribers to MenuChanged receive one MenuType value each time it is raised.
 */
using telvolia.Constants;

namespace telvolia.Views.Contents
{
    /// <summary>契約：MenuChanged イベントを持つ型（共通）。</summary>
    public interface IMenuChangeSource
    {
        event System.Action<MenuType> MenuChanged;
    }
}
