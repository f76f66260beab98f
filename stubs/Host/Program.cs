// Stand-in for the CAD application: opens a drawing, loads plug-ins as NETLOAD does, runs their commands from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Host
{
	public static class Program
	{
		/// <summary>Usage: Host.exe --dwg PATH plugin.dll ...; then one command name per line, QUIT or end of input ends.</summary>
		public static int Main(string[] args)
		{
			int dwg = Array.IndexOf(args, "--dwg");
			if (dwg < 0 || dwg + 1 >= args.Length)
			{
				Console.Error.WriteLine("Usage: Host.exe --dwg PATH [plugin.dll ...]");
				return 2;
			}
			Document document = CoreApplication.DocumentManager.Open(args[dwg + 1]);
			Console.WriteLine($"Drawing: {document.Name}");

			var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
			foreach (string plugin in args.Where((a, i) => i != dwg && i != dwg + 1))
			{
				Assembly assembly = Assembly.LoadFrom(plugin);
				Console.WriteLine($"Loaded {assembly.GetName().Name}");
				foreach (var command in Commands(assembly))
				{
					commands[command.Key] = command.Value;
					Console.WriteLine($"  command {command.Key}");
				}
			}

			while (true)
			{
				Console.Write("\nCommand: ");
				string line = Console.In.ReadLine();
				if (line == null)
					break;
				string name = line.Trim();
				if (name.Length == 0)
					continue;
				if (name.Equals("QUIT", StringComparison.OrdinalIgnoreCase))
					break;
				if (!commands.TryGetValue(name, out MethodInfo method))
				{
					Console.WriteLine($"Unknown command \"{name}\".");
					continue;
				}
				Run(name, method);
			}
			return 0;
		}

		/// <summary>
		/// The public methods marked [CommandMethod]. Members whose signatures need assemblies this runtime
		/// lacks (WPF under Mono) can't be inspected and are skipped.
		/// </summary>
		private static IEnumerable<KeyValuePair<string, MethodInfo>> Commands(Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types.Where(t => t != null).ToArray();
			}
			foreach (Type type in types)
			{
				MethodInfo[] methods;
				try
				{
					methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
				}
				catch (System.Exception ex) when (ex is TypeLoadException || ex is System.IO.FileNotFoundException)
				{
					continue;
				}
				foreach (MethodInfo method in methods)
				{
					CommandMethodAttribute[] attributes;
					try
					{
						attributes = method.GetCustomAttributes<CommandMethodAttribute>().ToArray();
					}
					catch (System.Exception ex) when (ex is TypeLoadException || ex is System.IO.FileNotFoundException)
					{
						continue;
					}
					foreach (CommandMethodAttribute attribute in attributes)
						yield return new KeyValuePair<string, MethodInfo>(attribute.GlobalName, method);
				}
			}
		}

		/// <summary>Instance methods run on a new instance of their class per command.</summary>
		private static void Run(string name, MethodInfo method)
		{
			Document document = CoreApplication.DocumentManager.MdiActiveDocument;
			try
			{
				object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
				method.Invoke(target, null);
				document?.RaiseCommandEnded(name);
			}
			catch (System.Exception ex)
			{
				System.Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				Console.WriteLine($"\nError in {name}: {inner.Message}");
			}
		}
	}
}
