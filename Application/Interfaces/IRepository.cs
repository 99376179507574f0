namespace Application.Interfaces
{
    /// <summary>
    /// Generic repository of one entity type, implemented by RepositoryAsync.
    /// </summary>
    public interface IRepository<TEntity> where TEntity : class
    {
    }
}
