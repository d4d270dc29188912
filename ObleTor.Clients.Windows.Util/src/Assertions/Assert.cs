namespace ObleTor.Clients.Windows.Util.Assertions
{
    using System;

    /// <summary>
    /// Checks of the program's own assumptions: a failed one throws with the formatted message.
    /// </summary>
    public static class Assert
    {
        public static void IsTrue(bool condition, string message, params object[] args)
        {
            if (!condition)
            {
                throw new InvalidOperationException(string.Format(message, args));
            }
        }

        public static void IsNotNull(object value, string message, params object[] args)
        {
            IsTrue(value != null, message, args);
        }

        public static void AreEqual(object expected, object actual, string message, params object[] args)
        {
            IsTrue(Equals(expected, actual), message, args);
        }
    }
}
