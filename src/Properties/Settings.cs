namespace AlriVia.Properties
{
    /// <summary>
    /// The default instance is synchronized, so the .NET Framework saves and reads it one thread at
    /// a time. Mono does not: a sync thread and the timers saving at once leave user.config
    /// unreadable, and the program then fails at its next start. The same lock is taken here.
    /// </summary>
    internal sealed partial class Settings
    {
        public override object this[string propertyName]
        {
            get
            {
                lock (this)
                {
                    return base[propertyName];
                }
            }
            set
            {
                lock (this)
                {
                    base[propertyName] = value;
                }
            }
        }

        public override void Save()
        {
            lock (this)
            {
                base.Save();
            }
        }
    }
}
