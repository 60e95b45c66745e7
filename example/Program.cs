using System;

/// <summary>
/// dotnet run --project example -- game|editor|maker [scene layout]: runs the program, reading host
/// lines from standard input; each line is echoed with what it prints.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Console.OutputEncoding = System.Text.Encoding.UTF8;
		Shell shell = new Shell();
		string started = shell.run(args.Length > 0 ? args[0] : "game", args.Length > 1 ? args[1] : null);
		Console.Write(started);
		if (started.StartsWith("unknown"))
		{
			return 1;
		}
		string line;
		while (!shell.quitted && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			Console.Write(shell.exec(line));
		}
		if (!shell.quitted)
		{
			Console.Write(shell.exec("quit"));
		}
		return 0;
	}
}
