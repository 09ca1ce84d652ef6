/*
 * Enums for the Adjust SDK environment, log levels and JSON binary tags; both numbered enums start
 * at 1 and count up one by one.
 */
namespace com.adjust.sdk {
    public enum AdjustEnvironment {
        Sandbox,
        Production
    }

    public enum AdjustLogLevel {
        Verbose = 1,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        Suppress
    }

    public enum JSONBinaryTag {
        Array = 1,
        Class,
        Value,
        IntValue,
        DoubleValue,
        BoolValue,
        FloatValue
    }
}
