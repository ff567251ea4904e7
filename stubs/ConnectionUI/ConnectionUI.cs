// Stand-in for the third-party Microsoft.Data.ConnectionUI library: data sources, data providers,
// connection properties over an ADO.NET connection string, and the interfaces of the connection
// dialog's parts.
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Microsoft.Data.ConnectionUI
{
    public interface IDataConnectionProperties
    {
        object this[string propertyName] { get; set; }
        bool IsComplete { get; }
        event EventHandler PropertyChanged;
        void Reset();
        void Parse(string s);
        void Test();
        string ToFullString();
    }

    /// <summary>The part of the connection dialog where one provider's properties are edited.</summary>
    public interface IDataConnectionUIControl
    {
        void Initialize(IDataConnectionProperties connectionProperties);
        void LoadProperties();
    }

    /// <summary>Connection properties kept in the connection string builder of an ADO.NET provider.</summary>
    public class AdoDotNetConnectionProperties : IDataConnectionProperties
    {
        private readonly string m_ProviderName;

        public AdoDotNetConnectionProperties(string providerName)
        {
            m_ProviderName = providerName;
            DbConnectionStringBuilder b = null;
            try
            {
                b = DbProviderFactories.GetFactory(providerName).CreateConnectionStringBuilder();
            }
            catch (ArgumentException)
            {
                // The provider is not registered on this machine: keep the keys as given.
            }
            ConnectionStringBuilder = b ?? new DbConnectionStringBuilder();
        }

        public event EventHandler PropertyChanged;

        protected DbConnectionStringBuilder ConnectionStringBuilder { get; private set; }

        public object this[string propertyName]
        {
            get
            {
                object v;
                return ConnectionStringBuilder.TryGetValue(propertyName, out v) ? v : null;
            }
            set
            {
                if (value == null)
                    ConnectionStringBuilder.Remove(propertyName);
                else
                    ConnectionStringBuilder[propertyName] = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Complete once any property is set.</summary>
        public virtual bool IsComplete
        {
            get { return ConnectionStringBuilder.Count > 0; }
        }

        public virtual void Reset()
        {
            ConnectionStringBuilder.Clear();
            OnPropertyChanged();
        }

        public void Parse(string s)
        {
            ConnectionStringBuilder.ConnectionString = s ?? string.Empty;
            OnPropertyChanged();
        }

        /// <summary>Opens a connection of the provider with the test string; failures are thrown.</summary>
        public virtual void Test()
        {
            using (var conn = DbProviderFactories.GetFactory(m_ProviderName).CreateConnection())
            {
                conn.ConnectionString = ToTestString();
                conn.Open();
            }
        }

        public virtual string ToFullString()
        {
            return ConnectionStringBuilder.ConnectionString;
        }

        protected virtual string ToTestString()
        {
            return ConnectionStringBuilder.ConnectionString;
        }

        protected void OnPropertyChanged()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>A kind of database the dialog offers, with the providers that reach it.</summary>
    public class DataSource
    {
        public DataSource(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
            Providers = new List<DataProvider>();
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public ICollection<DataProvider> Providers { get; private set; }

        public override string ToString()
        {
            return DisplayName ?? Name;
        }
    }

    /// <summary>
    /// An ADO.NET provider: its connection type, a description per data source name, the type of its
    /// properties editor per data source name (the empty name standing for any), and the type of its
    /// connection properties.
    /// </summary>
    public class DataProvider
    {
        private readonly IDictionary<string, string> m_Descriptions;
        private readonly IDictionary<string, Type> m_UIControlTypes;
        private readonly Type m_PropertiesType;

        public DataProvider(string name, string displayName, string shortDisplayName, string description,
            Type targetConnectionType, IDictionary<string, string> dataSourceDescriptions,
            IDictionary<string, Type> connectionUIControlTypes, Type connectionPropertiesType)
        {
            Name = name;
            DisplayName = displayName;
            ShortDisplayName = shortDisplayName;
            Description = description;
            TargetConnectionType = targetConnectionType;
            m_Descriptions = dataSourceDescriptions ?? new Dictionary<string, string>();
            m_UIControlTypes = connectionUIControlTypes ?? new Dictionary<string, Type>();
            m_PropertiesType = connectionPropertiesType;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string ShortDisplayName { get; private set; }
        public string Description { get; private set; }
        public Type TargetConnectionType { get; private set; }

        public string GetDescription(DataSource dataSource)
        {
            string d;
            return dataSource != null && m_Descriptions.TryGetValue(dataSource.Name, out d) ? d : Description;
        }

        public IDataConnectionUIControl CreateConnectionUIControl(DataSource dataSource)
        {
            Type t;
            if ((dataSource == null || !m_UIControlTypes.TryGetValue(dataSource.Name, out t))
                && !m_UIControlTypes.TryGetValue(string.Empty, out t))
                return null;
            return (IDataConnectionUIControl)Activator.CreateInstance(t);
        }

        public IDataConnectionProperties CreateConnectionProperties()
        {
            return m_PropertiesType == null ? null : (IDataConnectionProperties)Activator.CreateInstance(m_PropertiesType);
        }

        public override string ToString()
        {
            return DisplayName ?? Name;
        }
    }
}
