/*
 * Adds a Tutor value to the available login screens.
 */
using MetaversePack.Runtime;

public class LoginScreen_ZallaTra : LoginScreen
{
    public static LoginScreen_ZallaTra Tutor = new LoginScreen_ZallaTra("Tutor");

    private LoginScreen_ZallaTra(string value) : base(value) { }
}
