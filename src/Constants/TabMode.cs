/*
 * Login screen tab modes numbered implicitly from 0 in declared order.
 */
namespace telvolia.Constants
{
    public enum TabMode
    {
        Login,

        SubLogin,

        Register
    }
}
