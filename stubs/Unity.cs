// Stand-ins for the libraries that il2cpp calls and no package serves.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Mono.Cecil;
using NiceIO;
using Unity.Options;

namespace NiceIO
{
	public class NPath(string path)
	{
		public static NPath CurrentDirectory => new(Directory.GetCurrentDirectory());

		public bool IsRelative => !Path.IsPathRooted(path);

		public static NPath CreateTempDirectory(string prefix) => new(Directory.CreateTempSubdirectory(prefix).FullName);

		public NPath Combine(object other) => new(Path.Combine(path, other.ToString()));

		public override string ToString() => path;
	}
}

namespace Unity.Options
{
	public class ProgramOptionsAttribute : Attribute;

	public static class OptionsParser
	{
		public static void Prepare(string[] args, Assembly assembly)
		{
			foreach (var arg in args)
			{
				var parts = arg.TrimStart('-').Split('=', 2);
				var field = assembly.GetTypes().Where(t => t.IsDefined(typeof(ProgramOptionsAttribute))).SelectMany(t => t.GetFields()).First(f => f.Name.ToLower() == parts[0]);
				field.SetValue(null, field.FieldType == typeof(bool) ? true : field.FieldType == typeof(string[]) ? parts[1].Split(',') : parts[1]);
			}
		}
	}
}

namespace Unity.TinyProfiling
{
	public static class TinyProfiler
	{
		static string lines = "";

		public static IDisposable Section(string name, string details)
		{
			var watch = Stopwatch.StartNew();
			var section = new Component();
			section.Disposed += (_, _) => lines += $"<tspan x='0' dy='20'>{name} {details}: {watch.ElapsedMilliseconds} ms</tspan>";
			return section;
		}

		public static void ConfigureOutput(NPath output, string title) => AppDomain.CurrentDomain.ProcessExit += (_, _) => File.WriteAllText(output.ToString(), $"<svg xmlns='http://www.w3.org/2000/svg'><text y='20'>{title}{lines}</text></svg>");
	}
}

namespace Unity.IL2CPP
{
	[ProgramOptions]
	public static class CodeGenOptions
	{
		public static bool EnableStats;

		public static void SetToDefaults() => EnableStats = false;
	}

	public static class Stats
	{
		public static long ConversionMilliseconds;

		public static void WriteStats(TextWriter writer) => writer.WriteLine($"Conversion: {ConversionMilliseconds} ms");
	}

	public static class AssemblyConverter
	{
		public static void ConvertAssemblies(string[] assemblies, NPath outputDir)
		{
			Directory.CreateDirectory(outputDir.ToString());
			foreach (var assembly in assemblies)
			{
				var module = ModuleDefinition.ReadModule(assembly);
				// Each method becomes an empty C++ function whose name joins the module name and
				// the method's full name, with every non-word character turned into an underscore.
				// This stub writes no method bodies, unlike IL2CPP, which translates each method's
				// IL into C++ code.
				var functions = module.GetTypes().SelectMany(t => t.Methods).Select(m => $"void {Regex.Replace(module.Name + m.FullName, @"\W", "_")}() {{}}");
				File.WriteAllLines(outputDir.Combine(module.Name + ".cpp").ToString(), functions);
			}
		}
	}
}

namespace Unity.IL2CPP.Building
{
	public abstract class IL2CPPOutputBuilder
	{
		public static IL2CPPOutputBuilder ForCurrentPlatform() => new NativeIL2CPPOutputBuilder();

		public abstract void Build(string outputFile, NPath generatedCppDir);
	}

	public class NativeIL2CPPOutputBuilder : IL2CPPOutputBuilder
	{
		public override void Build(string outputFile, NPath generatedCppDir)
		{
			var gcc = Process.Start("g++", ["-shared", "-fPIC", "-o", outputFile ?? "a.out", .. Directory.GetFiles(generatedCppDir.ToString(), "*.cpp")]);
			gcc.WaitForExit();
			if (gcc.ExitCode != 0)
				throw new Exception("g++ failed");
		}
	}
}
