namespace telvolia.Constants
{
    /// <summary>
    /// AccountRole 的取值
    /// </summary>
    public enum UserRole
    {
        UserRole_Basic = 1,

        UserRole_Operator = 2,

        UserRole_Flagship = 3,

        UserRole_Staff = 4
    }
}
