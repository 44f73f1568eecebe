using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using System.IO;

namespace TypeResolution {
    /// <summary>
    /// Resolves assembly-qualified type names, including closed generic names, to runtime types;
    /// every assembly found is cached under its short name for the life of the process.
    /// </summary>
    internal class AssemblyTypeResolver {
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static AssemblyTypeResolver() {
			assemblyCache = new Dictionary<string, System.Reflection.Assembly>();

		}

        private static Dictionary<string, Assembly> assemblyCache;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AssemblyTypeResolver()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsGenericTypeName(string typeName)
        {
            return typeName.IndexOf('`') != -1;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Type ResolveType(string typeName)
        {
            // Locks on a shared Type object, the same one LoadAssemblyByName locks on, so
            // resolution and cache updates are serialized across threads.
            lock (typeof(Dictionary<string, System.Reflection.Assembly>))
            {

            Type result = null;

            // A name without a backtick is expected as "Namespace.Class, Assembly"; a name with no
            // comma throws IndexOutOfRangeException at parts[1].
            if (!IsGenericTypeName(typeName))
            {

            string[] parts = typeName.Split(new char[] { ',' });
            //类型名称
            string className = parts[0].Trim();
            //程序集名称
            string assemblyName = parts[1].Trim();
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            Type[] types = executingAssembly.GetTypes();
            // Types in this assembly match by Namespace + "." + Name, whatever assembly name is
            // given; nested and generic types never match this way because Name omits the
            // declaring type.
            foreach (Type type in types)
            {
                //获得匹配的类型           
                string nsAndName = type.Namespace + "." + type.Name;
                if (className == nsAndName)
                {
                    return type;
                }
            }

            try
            {
                System.Reflection.Assembly assembly = LoadAssemblyByName(assemblyName);
                // GetType is called with throwOnError false, so a missing type gives null and the
                // error below.
                result = assembly.GetType(className, false);
                if (result != null)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The new exception keeps only the inner message, not the inner exception or its
                // stack trace.
                throw new Exception("An error occurred resolving type: '" + ex.Message + "' type name: '" + typeName);
            }

            if (result == null)
            {
                throw new Exception("The dynamic type: '" + typeName + "' could not be found");
            }

            }

            try
            {

            try
            {
                // Type.GetType is tried first for generic names, since it resolves them when every
                // assembly can be found; any failure falls through to manual parsing.
                result = System.Type.GetType(typeName);
            }
            catch
            {
            }

            if (result != null)
            {
                return result;
            }

            int index = typeName.IndexOf('`');
            if (index == -1)
            {
                throw new Exception("Error generic type name: " + typeName);
            }

            string baseName = null;
            string remainder = null;

            baseName = typeName.Substring(0, index);
            remainder = typeName.Substring(index + 1);

            // Expects the form "Base`N[[Arg1, Asm1, ...],[Arg2, Asm2, ...]], GenericAsm, ...", for
            // example "System.Collections.Generic.List`1[[System.Int32, mscorlib]], mscorlib";
            // here this yields N = 1.
            int bracketIndex = remainder.IndexOf('[');
            string argumentCountText = remainder.Substring(0, bracketIndex);
            remainder = remainder.Substring(bracketIndex + 1, remainder.Length - bracketIndex - 1);
            int argumentCount = int.Parse(argumentCountText);
            List<Type> list = new List<Type>();
            for (int i = 0; i < argumentCount; i++)
            {
                string argumentAssemblyName;
                string argumentTypeName;
                //得到类型名称，程序集名称
                ParseGenericArgument(ref remainder, out argumentAssemblyName, out argumentTypeName);
                System.Reflection.Assembly argumentAssembly = LoadAssemblyByName(argumentAssemblyName);
                // An argument type that is not found is added as null, which makes MakeGenericType
                // throw below.
                Type item = argumentAssembly.GetType(argumentTypeName, false);
                list.Add(item);
            }

            // After the last argument the remainder starts at "], GenericAsm, ..."; dropping up to
            // the first comma leaves the generic type's assembly name, which must itself be
            // followed by a comma.
            index = remainder.IndexOf(',');
            remainder = remainder.Substring(index + 1, remainder.Length - index - 1);
            index = remainder.IndexOf(',');
            string genericAssemblyName = remainder.Substring(0, index).Trim();
            System.Reflection.Assembly genericAssembly = LoadAssemblyByName(genericAssemblyName);
            if (genericAssembly == null)
            {
                throw new Exception("Error loading assembly for generic type: " + genericAssemblyName);
            }

            Type[] arguments = list.ToArray();
            // The generic definition is looked up by its base name plus the count of parsed
            // arguments, for example "System.Collections.Generic.List`1".
            string genericTypeName = baseName + "`" + arguments.Length.ToString();
            Type genericDefinition = genericAssembly.GetType(genericTypeName);
            if (genericDefinition == null)
            {
                throw new Exception("Error getting type for generic type: " + genericTypeName);
            }

            result = genericDefinition.MakeGenericType(arguments);

            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred resolving generic type: '" + ex.Message);
            }

            return result;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ParseGenericArgument(ref string remainder, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = null;

            // Each call consumes one "[TypeName, AssemblyName, ...]" group from the remainder; the
            // group must have at least two commas, or Substring throws on index -1.
            int index = remainder.IndexOf('[');
            remainder = remainder.Substring(index + 1, remainder.Length - index - 1);
            index = remainder.IndexOf(',');
            typeName = remainder.Substring(0, index);
            if (typeName != null)
            {
                typeName = typeName.Trim();
            }

            remainder = remainder.Substring(index + 1, remainder.Length - index - 1);
            index = remainder.IndexOf(',');
            assemblyName = remainder.Substring(0, index);
            if (assemblyName != null)
            {
                assemblyName = assemblyName.Trim();
            }

            // Moves past the group's closing bracket so the next call starts at the following
            // argument.
            index = remainder.IndexOf(']');
            remainder = remainder.Substring(index + 1, remainder.Length - index - 1);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Reflection.Assembly LoadAssemblyByName(string aName)
        {
            // The name "void" is mapped to mscorlib, where System.Void is defined.
            if (aName == "void")
            {
                aName = "mscorlib";
            }

            // Takes the same lock object as ResolveType, so the cache is only read or written
            // under this lock; the lock is re-entrant, so calls from ResolveType do not deadlock.
            lock (typeof(Dictionary<string, System.Reflection.Assembly>))
            {

            string errors = "";
            // The cache key is the short name exactly as passed in, so "System" and " System" are
            // cached as separate entries.
            if (assemblyCache.ContainsKey(aName))
            {
                return assemblyCache[aName];
            }

            // Assemblies already listed in ZLib.BaseComm.loadedAssemblies are checked before any
            // load is attempted, so an assembly loaded earlier is reused instead of loaded again.
            foreach (System.Reflection.Assembly assembly in ZLib.BaseComm.loadedAssemblies)
            {
                int index = assembly.FullName.IndexOf(',');
                string shortName = assembly.FullName.Substring(0, index).Trim();
                if (shortName == aName)
                {
                    assemblyCache.Add(aName, assembly);
                    return assembly;
                }
            }

            System.Reflection.Assembly loaded = null;


            try
            {
                loaded = System.Reflection.Assembly.Load(aName);
                if (loaded != null)
                {
                    assemblyCache.Add(aName, loaded);
                    return loaded;
                }
            }
            catch (Exception ex)
            {
                // A failure here is recorded and the search goes on; the errors appear in the final
                // exception only if every later step also fails.
                errors = errors + "Assembly Load LastChance err: " + ex.Message + " aName: " + aName + "\r\n";
            }

            AssemblyName[] references = null;


            try
            {
                references = System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies();
                // The referenced-assembly lists of the executing, entry and calling assemblies are
                // scanned in that order; any exception in one scan skips only that scan.
                foreach (AssemblyName executingReference in references)
                {
                    if (executingReference.Name == aName)
                    {
                        loaded = System.Reflection.Assembly.Load(aName);
                        if (loaded != null)
                        {
                            assemblyCache.Add(aName, loaded);
                            return loaded;
                        }
                    }
                }
            }
            catch
            {
            }


            try
            {
                // GetEntryAssembly can return null, for example when hosted by unmanaged code; the
                // exception this causes is swallowed and the search moves on.
                System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
                references = entryAssembly.GetReferencedAssemblies();
                foreach (AssemblyName entryReference in references)
                {
                    if (entryReference.Name == aName)
                    {
                        loaded = System.Reflection.Assembly.Load(aName);
                        if (loaded != null)
                        {
                            assemblyCache.Add(aName, loaded);
                            return loaded;
                        }
                    }
                }
            }
            catch
            {
            }


            try
            {
                references = System.Reflection.Assembly.GetCallingAssembly().GetReferencedAssemblies();
                foreach (AssemblyName callingReference in references)
                {

                    if (callingReference.Name == aName)
                    {
                        loaded = System.Reflection.Assembly.Load(aName);
                        if (loaded != null)
                        {
                            assemblyCache.Add(aName, loaded);
                            return loaded;
                        }
                    }
                }
            }
            catch
            {
            }


            try
            {
                loaded = System.Reflection.Assembly.LoadWithPartialName(aName);
                if (loaded != null)
                {
                    assemblyCache.Add(aName, loaded);
                    return loaded;
                }
            }
            catch
            {
            }

            // The .dll file beside this assembly is tried next, then the same path directly, then
            // an .exe with the same base name.
            string dllPath = GetExecutingDirectory() + "\\" + aName + ".dll";
            try
            {
                loaded = LoadAssemblyFromFile(dllPath);
                if (loaded != null)
                {
                    assemblyCache.Add(aName, loaded);
                    return loaded;
                }
            }
            catch
            {
            }

            try
            {
                loaded = System.Reflection.Assembly.LoadFile(dllPath);
                if (loaded != null)
                {
                    assemblyCache.Add(aName, loaded);
                    return loaded;
                }
            }
            catch
            {
            }

            try
            {
                string exePath = GetExecutingDirectory() + "\\" + aName + ".exe";
                loaded = LoadAssemblyFromFile(exePath);
                if (loaded != null)
                {
                    assemblyCache.Add(aName, loaded);
                    return loaded;
                }
            }
            catch (Exception ex)
            {
                errors = errors + "Assembly Load3 err: " + ex.Message + " aName: " + aName + "\r\n";
            }

            // As a last step the name is compared with this assembly's own short name before the
            // search gives up.
            loaded = System.Reflection.Assembly.GetExecutingAssembly();
            string executingName = loaded.FullName;
            int commaIndex = executingName.IndexOf(',');
            executingName = executingName.Substring(0, commaIndex).Trim();
            if (executingName == aName)
            {
                assemblyCache.Add(aName, loaded);
                return loaded;
            }

            // The message holds only the failures recorded above; exceptions swallowed in the
            // other steps are not reported.
            throw new Exception("Could not locate assembly for class: " + aName + " err msg: " + errors);

            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static System.Reflection.Assembly LoadAssemblyFromFile(string filePath)
        {
            return System.Reflection.Assembly.LoadFile(filePath);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetExecutingDirectory()
        {
            System.Reflection.Module[] modules = System.Reflection.Assembly.GetExecutingAssembly().GetModules();
            // The first module's path gives the folder that the .dll and .exe fallbacks search.
            return Path.GetDirectoryName(modules[0].FullyQualifiedName);
        }
    }
}
