// Stand-in for the maker's framework: the scopes of the exception-signatures configuration.
namespace NorveVia.UI.Core.Exceptions.Enums
{
    public enum ExceptionConfigScope
    {
        ExceptionScopeOnStartApplication
    }
}
