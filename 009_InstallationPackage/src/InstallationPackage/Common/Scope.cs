/*
 * Holds the product, server, database type, schema, connection details and timeout as public
 * fields.
 */
using System;
using System.Data.SqlClient;

using InstallationPackage.Common.Wizard;

namespace InstallationPackage.Common {
  public class Scope {
    public ProductType Product;
    public string Server;
    public DatabaseServerType DatabaseType;
    public string DatabaseSchema;
    public string ConnectionString;
    public string Password;
    public Int32 Timeout;
  }
}
