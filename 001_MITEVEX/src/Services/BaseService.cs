/*
 * Abstract base that keeps the local database and web-service dependencies for derived services,
 * and offers a bulk update of any item list in the local database.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;
using Autofac;

namespace MITEVEX.Services
{
	public abstract class BaseService
	{
		protected readonly IDatabase _database;
		protected readonly IWebServices _webService;

		public BaseService(IDatabase database, IWebServices webService)
		{
			_database = database;
			_webService = webService;
		}

		public async Task UpdateAllInDatabase<T>(IList<T> items)
		{
			await _database.UpdateAllAsync(items);
		}
	}
}
