// Stand-in for the editor host (see ../shared/HOST.md): a solution (.sln) and the C# projects
// (.csproj) it lists, with their globals, documents, types and assembly references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DevExpress.CodeRush.StructuralParser;

namespace DevExpress.CodeRush.Core
{
    /// <summary>Named values kept with a solution (ExtensibilityGlobals) or a project (UserProperties).</summary>
    internal class HostGlobals : EnvDTE.Globals
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// DTE and Parent give null in this stub, unlike EnvDTE, where they give the environment
        /// object and the object the globals belong to.
        /// </summary>
        public EnvDTE.DTE DTE { get { return null; } }
        public object Parent { get { return null; } }
        public object VariableNames { get { return values.Keys.ToArray(); } }
        public object get_VariableValue(string name) { return values[name]; }
        public void set_VariableValue(string name, object value) { values[name] = value; }
        /// <summary>
        /// Every variable reports that it persists, and setting the flag is ignored, in this stub.
        /// In EnvDTE a variable is saved with the solution or project only once VariablePersists is
        /// set to true.
        /// </summary>
        public bool get_VariablePersists(string name) { return true; }
        public void set_VariablePersists(string name, bool persists) { }
        public bool get_VariableExists(string name) { return values.ContainsKey(name); }
    }

    /// <summary>The open solution; IsOpen is false until EditorHost.OpenSolution.</summary>
    internal class HostSolution : EnvDTE._Solution
    {
        readonly HostGlobals globals = new HostGlobals();
        internal readonly List<Project> ProjectList = new List<Project>();

        internal HostSolution(string path)
        {
            if (path == null)
                return;
            FullName = Path.GetFullPath(path);
            bool inGlobals = false;
            foreach (string line in File.ReadAllLines(FullName))
            {
                Match project = Regex.Match(line, "^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*\\.csproj)\"");
                string text = line.Trim();
                if (project.Success)
                    ProjectList.Add(new Project(project.Groups[1].Value, Project.PathIn(FullName, project.Groups[2].Value)));
                else if (text.StartsWith("GlobalSection("))
                    inGlobals = text.StartsWith("GlobalSection(ExtensibilityGlobals)");
                else if (inGlobals && text.Contains("="))
                    globals.set_VariableValue(text.Substring(0, text.IndexOf('=')).Trim(), text.Substring(text.IndexOf('=') + 1).Trim());
            }
        }

        public bool IsOpen { get { return FullName != null; } }
        public EnvDTE.Globals Globals { get { return globals; } }
        public string FullName { get; private set; }
        public string FileName { get { return FullName; } }
        public int Count { get { return ProjectList.Count; } }

        // What the plug-in does not call.
        public EnvDTE.Project Item(object index) { throw new NotSupportedException(); }
        public IEnumerator GetEnumerator() { throw new NotSupportedException(); }
        public EnvDTE.DTE DTE { get { throw new NotSupportedException(); } }
        public EnvDTE.DTE Parent { get { throw new NotSupportedException(); } }
        public void SaveAs(string fileName) { throw new NotSupportedException(); }
        public EnvDTE.Project AddFromTemplate(string fileName, string destination, string projectName, bool exclusive) { throw new NotSupportedException(); }
        public EnvDTE.Project AddFromFile(string fileName, bool exclusive) { throw new NotSupportedException(); }
        public void Open(string fileName) { throw new NotSupportedException(); }
        public void Close(bool saveFirst) { throw new NotSupportedException(); }
        public EnvDTE.Properties Properties { get { throw new NotSupportedException(); } }
        public bool IsDirty { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public void Remove(EnvDTE.Project proj) { throw new NotSupportedException(); }
        public string get_TemplatePath(string projectType) { throw new NotSupportedException(); }
        public bool Saved { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public EnvDTE.AddIns AddIns { get { throw new NotSupportedException(); } }
        public object get_Extender(string extenderName) { throw new NotSupportedException(); }
        public object ExtenderNames { get { throw new NotSupportedException(); } }
        public string ExtenderCATID { get { throw new NotSupportedException(); } }
        public EnvDTE.SolutionBuild SolutionBuild { get { throw new NotSupportedException(); } }
        public void Create(string destination, string name) { throw new NotSupportedException(); }
        public EnvDTE.Projects Projects { get { throw new NotSupportedException(); } }
        public EnvDTE.ProjectItem FindProjectItem(string fileName) { throw new NotSupportedException(); }
        public string ProjectItemsTemplatePath(string projectKind) { throw new NotSupportedException(); }
    }

    /// <summary>A C# project: its .cs documents, its globals, its types and its references.</summary>
    public class Project
    {
        readonly HostGlobals globals = new HostGlobals();
        internal readonly List<string> Documents = new List<string>();
        readonly List<AssemblyReference> references = new List<AssemblyReference>();

        internal Project(string name, string path)
        {
            Name = name;
            FullName = path;
            XDocument xml = XDocument.Load(path);
            Func<string, IEnumerable<XElement>> items = localName => xml.Descendants().Where(element => element.Name.LocalName == localName);
            foreach (XElement compile in items("Compile"))
                Documents.Add(PathIn(path, (string)compile.Attribute("Include")));
            if (Documents.Count == 0)
                Documents.AddRange(Directory.GetFiles(Path.GetDirectoryName(path), "*.cs", SearchOption.AllDirectories)
                    .Where(file => !Regex.IsMatch(file, @"[\\/](bin|obj)[\\/]", RegexOptions.IgnoreCase)));
            foreach (XElement properties in items("UserProperties").Where(element => element.Parent.Name.LocalName == "VisualStudio"))
                foreach (XAttribute attribute in properties.Attributes())
                    globals.set_VariableValue(attribute.Name.LocalName, attribute.Value);
            foreach (XElement reference in items("Reference"))
            {
                XElement hintPath = reference.Elements().FirstOrDefault(element => element.Name.LocalName == "HintPath");
                string assemblyName = ((string)reference.Attribute("Include")).Split(',')[0].Trim();
                string file = hintPath != null ? PathIn(path, hintPath.Value) : Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), assemblyName + ".dll");
                if (File.Exists(file))
                    references.Add(new AssemblyReference { AssemblyModel = new AssemblyModel { Assembly = new AssemblyFile { FilePath = file } } });
            }
            foreach (XElement reference in items("ProjectReference"))
                references.Add(new AssemblyReference { SourceProjectFullName = PathIn(path, (string)reference.Attribute("Include")) });
        }

        /// <summary>The full path of a path written relative to a solution or project file.</summary>
        internal static string PathIn(string file, string relativePath)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), relativePath.Replace('\\', Path.DirectorySeparatorChar)));
        }

        public string Name { get; private set; }
        public string FullName { get; private set; }
        public EnvDTE.Globals Globals { get { return globals; } }
        public List<AssemblyReference> AssemblyReferences { get { return references; } }

        /// <summary>The types declared in the project's documents; an open document is read as it
        /// stands in the editor.</summary>
        public List<LanguageElement> AllTypes
        {
            get
            {
                List<LanguageElement> types = new List<LanguageElement>();
                TextDocument open = EditorHost.ActiveDocument;
                foreach (string file in Documents.Where(File.Exists))
                    CollectTypes(open != null && open.FullName == file ? open.FileNode : CSharpTree.Build(null, File.ReadAllText(file)), types);
                return types;
            }
        }

        static void CollectTypes(LanguageElement element, List<LanguageElement> types)
        {
            foreach (LanguageElement child in element.Nodes)
                if (child.ElementType >= LanguageElementType.Namespace && child.ElementType <= LanguageElementType.Enum)
                {
                    if (child.ElementType != LanguageElementType.Namespace)
                        types.Add(child);
                    CollectTypes(child, types);
                }
        }
    }

    /// <summary>An assembly reference: a dll, or another project of the solution, which has no
    /// assembly model.</summary>
    public class AssemblyReference
    {
        public AssemblyModel AssemblyModel { get; internal set; }
        public string SourceProjectFullName { get; internal set; }
    }

    public class AssemblyModel
    {
        public AssemblyFile Assembly { get; internal set; }
    }

    public class AssemblyFile
    {
        public string FilePath { get; internal set; }
    }
}
