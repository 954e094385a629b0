namespace brataVia.Infrastructure
{
    /// <summary>
    /// Marks a view value whose binding goes through its Value
    /// </summary>
    public interface IViewProperty
    {
    }
}
