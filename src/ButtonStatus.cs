//Values of Prize.ButtonStatus (the server's SpecialFunctionality).
public static class ButtonStatus
{
    public const int PendingFulfillment = 1;
}
