/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace QuasaNo.Updater;

internal class AutoUpdate
{
    public AutoUpdate(){}

}
