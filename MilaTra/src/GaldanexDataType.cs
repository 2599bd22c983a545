/*
 * Lists the four dataset kinds, numbered one to four.
 */
namespace MilaTra
{
    public enum GaldanexDataType
    {
        GaldanexActivityBased = 1,
        GaldanexAdditions = 2,
        GaldanexWaitList = 3,
        GaldanexDataRow = 4
    }
}
