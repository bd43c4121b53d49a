namespace Library
{
    /// <summary>
    /// The proxy through which the service is reached; an empty address connects directly.
    /// </summary>
    public class ProxySetup
    {
        public string Address = string.Empty;

        public ManagerObj GetManager()
        {
            ManagerObj manager = new ManagerObj();
            manager.Proxy = Address;
            return manager;
        }
    }
}
