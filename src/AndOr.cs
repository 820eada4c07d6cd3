/*
 * Enum choosing And (0) or Or (1), passed to query builders such as Between and Like.
 */
namespace BaseLibrary.CDataContext
{

    public enum AndOr
    {
        And = 0,
        Or = 1
    }
}
