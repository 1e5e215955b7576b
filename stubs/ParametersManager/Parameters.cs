// Stand-in for the host framework's parameters manager: attributes by path, models with their
// configurations, parameters and files. A path is MDL#m|CFG#c|...|PRM#p|ATB#a|PPT#x; a
// configuration is found by its own id anywhere in its model, so every CFG node but the last is
// dropped before a path is looked up.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using ParametersManager.ParametersData.Values;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Dictionaries;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Architecture
{
    public class ParametersManagerBrick
    {
        private readonly Dictionary<string, ParameterAttribute> attributes = new Dictionary<string, ParameterAttribute>();
        private readonly Dictionary<string, Model> models = new Dictionary<string, Model>();

        /// <summary>Names the manager in traces.</summary>
        public string Name { get; set; } = "";

        /// <summary>The configuration whose files a model reads and writes ("" when files are not kept per configuration).</summary>
        public virtual string FilesConfiguration => "";

        public static string Normalize(string path)
        {
            string[] nodes = path.Split('|');
            int lastConfiguration = Array.FindLastIndex(nodes, node => node.StartsWith("CFG#", StringComparison.Ordinal));
            return string.Join("|", nodes.Where((node, i) => !node.StartsWith("CFG#", StringComparison.Ordinal) || i == lastConfiguration));
        }

        /// <summary>Creates the attribute, or gives an existing one its value.</summary>
        public void Declare(string path, object value)
        {
            string key = Normalize(path);
            if (!attributes.TryGetValue(key, out ParameterAttribute attribute))
            {
                attributes[key] = attribute = new ParameterAttribute(Name + " " + key);
            }
            attribute.Value = value;
        }

        public IAttribute GetAttribute(string path) =>
            attributes.TryGetValue(Normalize(path), out ParameterAttribute attribute) ? attribute : null;

        public object GetElement(string path) => GetAttribute(path);

        public IModel GetModel(string id)
        {
            if (!models.TryGetValue(id, out Model model))
            {
                models[id] = model = new Model(this, id);
            }
            return model;
        }

        internal bool HasPathsUnder(string prefix) => attributes.Keys.Any(key => key.StartsWith(prefix, StringComparison.Ordinal));
    }

    internal class Model : IModel
    {
        private readonly ParametersManagerBrick manager;
        private readonly string id;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public Model(ParametersManagerBrick manager, string id)
        {
            this.manager = manager;
            this.id = id;
        }

        public IConfiguration GetConfiguration(string name)
        {
            string prefix = "MDL#" + id + "|CFG#" + name + "|";
            return manager.HasPathsUnder(prefix) ? new Configuration(manager, prefix) : null;
        }

        private string FileKey(string name, string version) => manager.FilesConfiguration + "/" + name + "/" + version;

        public bool SetFileContent(string name, string version, byte[] content)
        {
            files[FileKey(name, version)] = content;
            Trace.WriteLine($"{manager.Name} stored file {id} {name} {version} {manager.FilesConfiguration}: {Convert.ToHexString(content)}");
            return true;
        }

        public byte[] GetFileContent(string name, string version) =>
            files.TryGetValue(FileKey(name, version), out byte[] content) ? content : null;

        public bool FileExists(string name, string version) => files.ContainsKey(FileKey(name, version));
    }

    /// <summary>A configuration or a parameter: what lies under a path prefix.</summary>
    internal class Configuration : IConfiguration, IParameter
    {
        private readonly ParametersManagerBrick manager;
        private readonly string prefix;

        public Configuration(ParametersManagerBrick manager, string prefix)
        {
            this.manager = manager;
            this.prefix = prefix;
        }

        public IParameter GetParameter(string id)
        {
            string parameterPrefix = prefix + "PRM#" + id + "|";
            return manager.HasPathsUnder(parameterPrefix) ? new Configuration(manager, parameterPrefix) : null;
        }

        public IExtendedAttribute GetAttribute(string name) => manager.GetAttribute(prefix + "ATB#" + name) as IExtendedAttribute;

        IAttribute IParameter.GetAttribute(string name) => GetAttribute(name);
    }
}

namespace ParametersManager.ParametersData.Values
{
    /// <summary>An attribute's value: text, a list of texts, or whatever a service changed it to.</summary>
    public class ParameterAttribute : IExtendedAttribute
    {
        private readonly string name;

        public ParameterAttribute(string name)
        {
            this.name = name;
        }

        public object Value { get; set; }

        public string AsString() =>
            Value is List<string> list ? string.Join(";", list) : Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";

        public bool AsBoolean() => Value is bool flag ? flag : bool.Parse(AsString());

        public object AsObject() => Value;

        public void ChangeFrom(object sender, object value)
        {
            Value = value;
            Trace.WriteLine($"changed {name} = {AsString()}");
        }

        public void ChangeFromString(object sender, string text) => ChangeFrom(sender, text);
    }
}

namespace ParametersManager.Valorizations
{
    public static class ElementPath
    {
        public static string _CreateNode(string kind, string id) => kind + "#" + id;

        public static string _CreatePathFromNodes(params string[] nodes) => string.Join("|", nodes);
    }

    public static class HexaTool
    {
        public static string ByteArrayToHexaString(byte[] bytes) => Convert.ToHexString(bytes);
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        string AsString();

        bool AsBoolean();

        object AsObject();

        void ChangeFrom(object sender, object value);

        void ChangeFromString(object sender, string text);
    }
}

namespace ParametersManager.Valorizations.Dictionaries
{
    public interface IExtendedAttribute : IAttribute
    {
    }
}

namespace ParametersManager.Valorizations.Model
{
    public interface IModel
    {
        IConfiguration GetConfiguration(string name);

        bool SetFileContent(string name, string version, byte[] content);

        byte[] GetFileContent(string name, string version);

        bool FileExists(string name, string version);
    }
}

namespace ParametersManager.Valorizations.Configurations
{
    public interface IConfiguration
    {
        IParameter GetParameter(string id);

        IExtendedAttribute GetAttribute(string name);
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter
    {
        IAttribute GetAttribute(string name);
    }
}
