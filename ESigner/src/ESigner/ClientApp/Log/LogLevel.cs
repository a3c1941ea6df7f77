/*
 * Log severity levels; the implicit values run from Debug at zero to Critical at four.
 */
namespace ESigner.ClientApp.Log;

public enum LogLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Critical
}
