// Stand-in for the shop platform's data layer (Nop.Data): a repository over SQLite through
// linq2db, the migration attribute and the entity builder base.
using System.Globalization;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Microsoft.Extensions.Configuration;
using Nop.Core;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null);
        Task<TEntity> GetByIdAsync(int? id);
        Task InsertAsync(TEntity entity);
        Task UpdateAsync(TEntity entity);
        Task DeleteAsync(TEntity entity);
    }

    /// <summary>
    /// One linq2db connection per scope, on the SQLite database of the connection string "Default".
    /// </summary>
    public class DataConnectionScope : IDisposable
    {
        public DataConnectionScope(IConfiguration configuration)
        {
            Connection = new DataConnection(new DataOptions()
                .UseSQLite(configuration.GetConnectionString("Default"), SQLiteProvider.Microsoft));
        }

        public DataConnection Connection { get; }

        public void Dispose() => Connection.Dispose();
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly DataConnection _db;

        public EntityRepository(DataConnectionScope scope)
        {
            _db = scope.Connection;
        }

        public IQueryable<TEntity> Table => _db.GetTable<TEntity>();

        public async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null)
        {
            return await (func == null ? Table : func(Table)).ToListAsync();
        }

        public async Task<TEntity> GetByIdAsync(int? id)
        {
            return id is null or 0 ? null : await Table.FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task InsertAsync(TEntity entity)
        {
            entity.Id = await _db.InsertWithInt32IdentityAsync(entity);
        }

        public Task UpdateAsync(TEntity entity) => _db.UpdateAsync(entity);

        public Task DeleteAsync(TEntity entity) => _db.DeleteAsync(entity);
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    /// <summary>
    /// The version is the given date's ticks. Migrations run outside a transaction, so what a
    /// migration writes through the repositories is not locked out by the runner's connection.
    /// </summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks,
                TransactionBehavior.None, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}
