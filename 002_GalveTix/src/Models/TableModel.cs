namespace GalveTix.Models
{
    /// <summary>
    /// Base of the classes that load one table row in their constructor and write it back.
    /// </summary>
    public abstract class TableModel
    {
        protected abstract void Select(string where);
        public abstract void Update();
    }
}
