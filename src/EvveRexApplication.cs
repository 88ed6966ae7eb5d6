/*
 * Creates one TdDatabase when the Android application object starts and shares it with the rest of
 * the app through a static property.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using EvveRex.Droid.Database;

namespace EvveRex.Droid
{
  //You can specify additional application information in this attribute
  [Application (Name = "com.evverex.droid.EvveRexApplication")]
  public class EvveRexApplication : Application
  {
    #region Fields and Properties
    private static TdDatabase     _database;
    /// <summary>
    /// Returns null until OnCreate has run, so code must not read it before the application is
    /// created.
    /// </summary>
    public static TdDatabase      Database
    {
      get { return _database; }
    }
    #endregion

    public            EvveRexApplication         (IntPtr handle, JniHandleOwnership ownerShip)
      : base(handle, ownerShip)
    {
    }

    public override   void              OnCreate         ()
    {
      // The base call runs first, and only then is the database built.
      base.OnCreate ();
      
      // Initialize the database
      CreateAndInitializeDatabase();
    }

    private           void              CreateAndInitializeDatabase      ()
    {
      _database = new TdDatabase();
    }

  }
}
