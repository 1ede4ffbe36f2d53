/*
 * Callback contract reporting SQL server error and timeout states as on/off flags.
 */
using System.Data.SqlClient;

namespace ElteBex
{
  public interface SqlConnectionInterface
  {
    void sqlServerError(bool isError);
    void sqlTimeoutError(bool active);
  }
}
