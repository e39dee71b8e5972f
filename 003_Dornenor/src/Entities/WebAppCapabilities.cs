/*
 * Declares an empty, parameterless capabilities type with no members.
 */
namespace Dornenor.Entities;

public class WebAppCapabilities
{
    public WebAppCapabilities() { }
}
