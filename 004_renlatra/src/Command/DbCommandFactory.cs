/*
 * Creates the DbCommand for the key db.
 */
namespace renlatra.Command
{
  internal class DbCommandFactory : BaseCommandFactory
  {
    public override BaseCommand Create()
    {
      return new DbCommand();
    }

    public override string[] GetCommandKeys()
    {
      return new string[] { "db" };
    }
  }
}
