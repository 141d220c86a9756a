/*
 * Reads and changes the InstrumentsInventory rows of one user, with every query filtered on the
 * given login. Each method builds its SQL with SqlQueryBuilder and SqlExpressionCompiler and runs
 * it through the inherited database field. Read rows are turned into CardItem objects, and saved
 * cards are turned back into rows. Changes to a single row first look it up through _findOne by
 * barcode and login.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MITEVEX.Helpers;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;

namespace MITEVEX.Services
{
    public class InventoryService: BaseService, IInventoryService
    {
        public InventoryService(IDatabase database, IWebServices webservice): base(database, webservice)
        {}

        /// <summary>
        /// Removes the user's rows whose VerifiedStatus is anything but "none", keeping only rows
        /// still marked "none".
        /// </summary>
        public async Task DeleteValidated(string userLogin) {
            SqlQueryBuilder builder = new SqlQueryBuilder("delete from InstrumentsInventory");
            builder.AddWhere(SqlExpressionCompiler.NotEqual("VerifiedStatus"), "none");
            builder.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            SqlQuery query = builder.Build();

            await _database.ExecuteQuery(query);
        }

        /// <summary>
        /// Counts the user's rows whose VerifiedStatus is "expected" or "none", so rows with any
        /// other status are left out.
        /// </summary>
        public async Task<int> GetCountInventoryExceptUnexpectedOnes(string userLogin)
        {
            SqlQueryBuilder builder = new SqlQueryBuilder("SELECT COUNT(*) FROM InstrumentsInventory");
            builder.AddWhere(SqlExpressionCompiler.In("VerifiedStatus", 2), new[] { "expected", "none" });
            builder.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            SqlQuery query = builder.Build();

            return await _database.ExecuteQueryCount(query);
        }

        /// <summary>
        /// True as soon as the user has any row, whatever its status; a user with no rows gives
        /// false.
        /// </summary>
        public async Task<bool> HasInventoryInProgress(string userLogin)
        {
            SqlQueryBuilder builder = new SqlQueryBuilder("SELECT COUNT(*) FROM InstrumentsInventory");
            builder.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            SqlQuery query = builder.Build();

            return await _database.ExecuteQueryCount(query) > 0;
        }

        public async Task<List<CardItem>> GetAllInventories(string userLogin, int offset = -1, int limit = -1)
        {
            SqlQueryBuilder builder = new SqlQueryBuilder("SELECT * FROM InstrumentsInventory");

            // Paging applies only when both offset and limit are given; with either left at -1,
            // every row of the user is returned.
            if (offset != -1 && limit != -1)
            {
                builder.SetOffset(offset);
                builder.SetLimit(limit);
            }

            builder.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            SqlQuery query = builder.Build();

            List<InstrumentsInventory> inventories = await _database.ExecuteQuery<InstrumentsInventory>(query);

            return _constructCardItemList(inventories);
        }

        public async Task<List<CardItem>> GetAllInventoriesExceptUnexpectedOnes(string userLogin, int offset = -1, int limit = -1)
        {
            SqlQueryBuilder builder = new SqlQueryBuilder("SELECT * FROM InstrumentsInventory");

            // Here only offset decides paging, so limit is passed on as given even when it is
            // still -1.
            if (offset != -1)
            {
                builder.SetLimit(limit);
                builder.SetOffset(offset);
            }

            builder.AddWhere(SqlExpressionCompiler.In("VerifiedStatus", 2), new[] { "expected", "none" });
            builder.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            SqlQuery query = builder.Build();

            List<InstrumentsInventory> inventories = await _database.ExecuteQuery<InstrumentsInventory>(query);

            return _constructCardItemList(inventories);
        }

        public async Task SaveInstrumentsInventory(List<CardItem> list, string userLogin)
        {
            List<InstrumentsInventory> inventories = new List<InstrumentsInventory>();
            // Each card is stamped with the login, then the whole batch goes to the database in
            // one insert call; an empty list is still passed on.
            foreach(CardItem item in list)
            {
                inventories.Add(InstrumentsInventory.FromCardItem(item, userLogin));
            }

            await _database.InsertInstrumentsInventoryAsync(inventories);
        }

        public async Task UpdateInstrumentInventoryStatus(string barcode, string verifiedStatus, string userLogin)
        {
            InstrumentsInventory inventory = await _findOne(barcode, userLogin);

            // No match, or more than one, leaves the table untouched without error.
            if (inventory == null)
                return;

            inventory.VerifiedStatus = verifiedStatus;

            await _database.UpdateInventory(inventory);
        }

        public async Task DeleteInventory(string barcode, string userLogin)
        {
            InstrumentsInventory inventory = await _findOne(barcode, userLogin);

            // The lookup only guards the delete: with zero or several matching rows nothing is
            // removed, even though the delete would match them all.
            if (inventory == null)
                return;

            SqlQueryBuilder builder = new SqlQueryBuilder("DELETE FROM InstrumentsInventory");
            builder.AddWhere(SqlExpressionCompiler.Equal("Marquage"), barcode);
            builder.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            SqlQuery query = builder.Build();

            await _database.ExecuteQuery(query);
        }

        public async Task ResetDatabase()
        {
            // Takes no login, so unlike the other methods it is not scoped to one user.
            await _database.TruncateInventory();
        }

        /// <summary>
        /// Keeps the order the query returned; an empty input gives an empty list.
        /// </summary>
        private static List<CardItem> _constructCardItemList(List<InstrumentsInventory> inventories)
        {
            List<CardItem> items = new List<CardItem>();

            foreach(InstrumentsInventory inv in inventories)
            {
                items.Add(InstrumentsInventory.ToCardItem(inv));
            }

            return items;
        }
        
        private async Task<InstrumentsInventory> _findOne(string barcode, string userLogin)
        {
            SqlQueryBuilder builder = new SqlQueryBuilder("SELECT * FROM InstrumentsInventory");
            builder.AddWhere(SqlExpressionCompiler.Equal("Marquage"), barcode);
            builder.AddWhere(SqlExpressionCompiler.Equal("UserLogin"), userLogin);
            SqlQuery query = builder.Build();

            List<InstrumentsInventory> inventories = await _database.ExecuteQuery<InstrumentsInventory>(query);

            // Duplicate barcodes are treated like missing ones, so callers get null for both.
            if (inventories.Count == 0 || inventories.Count > 1)
                return null;

            return inventories[0];
        }
    }
}
