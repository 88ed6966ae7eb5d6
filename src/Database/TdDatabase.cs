using System;
using System.Collections.Generic;
using System.Linq;
using EvveRex.Droid.Devices.SuperAthina;
using SQLite;

namespace EvveRex.Droid.Database
{
    /// <summary>
    /// Owns a single SQLite connection to a file in the app's personal folder and makes sure the
    /// measurements table exists.
    /// </summary>
    public class TdDatabase
    {
        private const string FileName = "TdDB.db3";
        private readonly SQLiteConnection _connection;

        public TdDatabase()
        {
            _connection = GetConnection();
            // CreateTable adds the table or missing columns if needed and leaves existing rows in
            // place, so it is run on every construction.
            _connection.CreateTable<SuperAthinaMeasurementsEntity>();
        }
        private static SQLiteConnection GetConnection()
        {
            // UserProfile is the app's home folder ($HOME), as Personal is under Xamarin.Android;
            // .NET on Linux gives Personal as ~/Documents, or nothing when that folder is missing.
            var homePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var path = System.IO.Path.Combine(homePath, FileName); // home folder

            // The second argument asks SQLite-net to store DateTime values as ticks instead of
            // text.
            var conn = new SQLiteConnection(path, true);
            return conn;
        }

        // Methods
        public void InsertSuperAthinaMeasurementsItem(SuperAthinaMeasurementsEntity entity)
        {
            _connection.Insert(entity);
        }
        public List<SuperAthinaMeasurementsEntity> GetSuperAthinaMeasurementsItemsAll()
        {
            return _connection.Table<SuperAthinaMeasurementsEntity>().ToList();
        }
        public void DeleteSuperAthinaMeasurementsItemsAll()
        {
            // Removes every stored measurement row at once, with no filter.
            _connection.DeleteAll<SuperAthinaMeasurementsEntity>();
        }


    }
}
