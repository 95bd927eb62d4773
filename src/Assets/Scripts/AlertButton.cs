namespace Galranix
{
    /// <summary>
    /// Вид окна подтверждения, передается в Alert.ShowAlert как приоритет
    /// </summary>
    public static class AlertButton
    {
        public const int YES_NO = 2;
        public const int TWO_BUTTONS = 3;
    }
}
