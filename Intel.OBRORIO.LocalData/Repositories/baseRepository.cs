/*
 * Gives each entity type a repository over a context taken from the factory at construction.
 * Delete and the SaveOrUpdate overrides only stage changes in that context. Commit writes every
 * pending change in it, including changes staged by other repositories built from the same
 * factory. Dispose disposes that shared context for all of them, and Copy makes a deep copy
 * through a DataContractSerializer round trip in memory.
 */
using Intel.OBRORIO.LocalData.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.IO;
namespace Intel.OBRORIO.LocalData.Repositories
{
    public abstract class baseRepository<T>: IDisposable, IRepository<T> where T: baseEntity
    {
        protected IDataContext _context;
        private readonly IDbSet<T> _dbset;

        protected baseRepository(IDatabaseFactory databaseFactory)
        {
            _context = databaseFactory.Get();

            _dbset = _context.DbSet<T>();
        }

        public virtual IQueryable<T> GetAll()
        {
            return _dbset;
        }

        /// <summary>
        /// Mark entity to be deleted, commit action to actually remove entity
        /// </summary>
        /// <param name="entity"></param>
        public virtual void Delete(T entity)
        {
            _dbset.Remove(entity);
        }

        public int Commit()
        {
            return _context.ObjectContext().SaveChanges();
        }

        public void Dispose()
        {
            _context.Dispose();
        }

        #region utils
        //
        //Deep clone
        //
        public T Copy(T entity)
        {
            DataContractSerializer serializer = new DataContractSerializer(entity.GetType());

            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, entity);

            // Rewinding is needed, or ReadObject would start reading at the end of the written
            // data.
            stream.Position = 0;

            return (T)serializer.ReadObject(stream);
        }
        #endregion

        /// <summary>
        /// The base version throws, so any repository whose entities are saved through SaveOrUpdate
        /// overrides it.
        /// </summary>
        public virtual void SaveOrUpdate(T entity)
        {
            throw new NotImplementedException();
        }
    }
}
