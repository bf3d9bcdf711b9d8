namespace Garridor.Api.Core.Data
{
    /// <summary>
    /// The working group a print request comes from; its callers only pass it on and test it for null.
    /// </summary>
    public class WorkingGroup
    {
    }
}
