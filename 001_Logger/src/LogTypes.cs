/*
 * Three severity names for logging: ERROR, INFO and DEBUG.
 */
namespace Logger
{
    public enum LogTypes { ERROR,INFO,DEBUG};
}
