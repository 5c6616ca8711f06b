using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;

/// <summary>A backend stand-in of its own and the example run as a user runs it: a scene, typed commands, its output.</summary>
public sealed class SceneRun : IDisposable
{
	public readonly string DataDir = Directory.CreateTempSubdirectory("app-data").FullName;
	public readonly string ServerDir = Directory.CreateTempSubdirectory("server-data").FullName;
	public readonly string ServerUrl;
	readonly WebApplication m_server;

	public SceneRun()
	{
		m_server = BackendServer.Build(0, ServerDir);
		m_server.StartAsync().Wait();
		ServerUrl = m_server.Urls.First();
	}

	public string Run(string scene, params string[] commands) { return RunWith(scene, new string[0], commands); }

	public string RunWith(string scene, string[] options, params string[] commands)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		start.ArgumentList.Add(scene);
		foreach (string option in options)
			start.ArgumentList.Add(option);
		start.Environment["APP_SERVER_URL"] = ServerUrl;
		start.Environment["APP_DATA_DIR"] = DataDir;
		using (Process process = Process.Start(start))
		{
			process.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
			process.StandardInput.Close();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}

	/// <summary>The lines of each `screen` in the output.</summary>
	public static List<List<string>> Screens(string output)
	{
		List<List<string>> screens = new List<List<string>>();
		foreach (string line in output.Split('\n').Select(l => l.TrimEnd('\r')))
		{
			if (line == "screen")
				screens.Add(new List<string>());
			else if (screens.Count > 0 && (line.StartsWith("texture ") || line.StartsWith("label ") || line.StartsWith("quad ")))
				screens[screens.Count - 1].Add(line);
		}
		return screens;
	}

	/// <summary>Puts an image into the backend as another user's upload and answers its id.</summary>
	public string Upload(string userId, byte[] image)
	{
		MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent("TestName"), "name" }, { new StringContent(userId), "userid" }, { new ByteArrayContent(image), "fileUpload", "photo.jpg" } };
		return Post("/apppweek/uploadimg.php", form);
	}

	public string Get(string path) { return new HttpClient().GetStringAsync(ServerUrl + path).Result; }
	public string Post(string path, HttpContent content) { return new HttpClient().PostAsync(ServerUrl + path, content).Result.Content.ReadAsStringAsync().Result; }

	public void Dispose()
	{
		m_server.StopAsync().Wait();
		Directory.Delete(DataDir, true);
		Directory.Delete(ServerDir, true);
	}
}
