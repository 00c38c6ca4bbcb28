/*
 * Declares a punch identified only by its string Id.
 */
namespace LSTParser
{
    public interface IPunch
    {
        string Id { get; }
    }
}
