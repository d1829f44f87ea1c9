/*
 * Routes mod messages to the game log. Debug messages pass only when the config's debug flag is
 * on, while warnings and errors always go through.
 */
namespace CustomSkeletonLoader
{
    internal static class ModLogger
    {
        internal static void Debug(string message)
        {
            if (ModConfigIntegration.IsDebugLogEnabled())
            {
                MegaCrit.Sts2.Core.Logging.Log.Info(message);
            }
        }

        internal static void Warn(string message)
        {
            MegaCrit.Sts2.Core.Logging.Log.Warn(message);
        }

        internal static void Error(string message)
        {
            MegaCrit.Sts2.Core.Logging.Log.Error(message);
        }
    }
}
