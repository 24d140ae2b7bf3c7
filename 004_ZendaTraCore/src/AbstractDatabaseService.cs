/*
 * Generic base for table services: each entity type gets table setup plus fetch-all and
 * fetch-by-id reads, all delegated to the injected database service. Every read then rewrites each
 * DateTime property of the loaded entities to UTC kind before returning them. The async variants
 * run the synchronous reads on the thread pool, so they get the same post-processing.
 */
using QuasaDex.Data.Sqlite;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System;
using System.Reflection;
using MvvmCross.Platform;

namespace ZendaTra.Core
{
    public abstract class AbstractDatabaseService<TEntity> : IAbstractDatabaseDataService<TEntity> where TEntity : EvlaTec, new()
    {
        readonly INMDatabaseService _databaseService;

        protected AbstractDatabaseService(INMDatabaseService databaseService)
        {
            _databaseService = databaseService;
        }

        public void InitializeTable()
        {
            _databaseService.InitializeTable<TEntity>();
        }

        public IList<TEntity> GetAll()
        {
            var entities = _databaseService.GetAll<TEntity>() as IList<TEntity>;
            ForceDateTimePropertiesToUtcKind(entities);

            return entities;
        }

        public Task<IList<TEntity>> GetAllAsync()
        {
            // Task.Run moves the blocking read and the reflection pass off the caller's thread;
            // any exception surfaces when the returned task is awaited.
            return Task.Run(() =>
            {
                return GetAll();
            });
        }

        public TEntity GetById(object id)
        {
            TEntity entity = _databaseService.Get<TEntity>(id);
            ForceDateTimePropertiesToUtcKind(entity);

            return entity;
        }

        public Task<TEntity> GetByIdAsync(object id)
        {
            return Task.Run(() =>
            {
                return GetById(id);
            });
        }

        void ForceDateTimePropertiesToUtcKind(IEnumerable<TEntity> entities)
        {
            foreach (TEntity entity in entities)
            {
                ForceDateTimePropertiesToUtcKind(entity);
            }
        }

        void ForceDateTimePropertiesToUtcKind(TEntity entity)
        {
            // Reflection lists TEntity's public properties once per entity, so a list of n rows
            // repeats the lookup n times.
            var properties = typeof(TEntity).GetProperties() as IEnumerable<PropertyInfo>;

            foreach (PropertyInfo propertyInfo in properties)
            {
                // Only properties of exactly DateTime are touched; DateTime? properties fail this
                // type check and keep their kind.
                if (propertyInfo.PropertyType == typeof(DateTime))
                {
                    DateTime entityProperty = (DateTime)propertyInfo.GetValue(entity);
                    DateTime entityPropertyWithUtcKind = ForceDateTimeToUtcKind(entityProperty);
                    propertyInfo.SetValue(entity, entityPropertyWithUtcKind);
                }
            }
        }

        DateTime ForceDateTimeToUtcKind(DateTime original)
        {
            // Only the kind flag changes and the tick count is kept, so a value read back as 10:00
            // becomes 10:00 UTC without any time-zone conversion.
            return new DateTime(original.Ticks, DateTimeKind.Utc);
        }
    }
}
