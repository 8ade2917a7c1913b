/*
 * Cell kinds in the chat history list. Normal is 0 and the default.
 */
namespace Elronia.Templates.ChatHistoryPageTemplates
{
    public enum ChatHistoryCellTypes
    {
        Normal = 0,

        PeopleNearby,
    }
}
