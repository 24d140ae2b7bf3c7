/*
 * A generic read contract for entities that derive from EvlaTec and have a parameterless
 * constructor. It offers table setup, plus sync and async reads of all rows or one row by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZendaTra.Core
{
	public interface IAbstractDatabaseDataService<TEntity> where TEntity : EvlaTec, new()
	{
		void InitializeTable();
		IList<TEntity> GetAll();
		Task<IList<TEntity>> GetAllAsync();
		TEntity GetById(Object id);
		Task<TEntity> GetByIdAsync(Object id);
	}
}
