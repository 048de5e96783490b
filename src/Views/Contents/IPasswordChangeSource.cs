/*
 * PasswordChanged carries no arguments, so subscribers learn only that a change happened.
 */
namespace telvolia.Views.Contents
{
    /// <summary>契約：パスワード変更通知を持つ型。</summary>
    public interface IPasswordChangeSource
    {
        event System.Action PasswordChanged;
    }
}
