/*
 * Runs the example program as a separate dotnet process against a web backend started in this
 * process, each with its own temporary data directory. The constructor starts the backend and
 * records its URL. A Session passes that URL and the data directory to the child through
 * environment variables, writes typed commands to its standard input and collects its standard
 * output. Screens parses a finished output afterwards, and Screen reads one screen while the
 * process still runs. Dispose stops the backend and deletes both directories.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Xunit;

/// <summary>A backend stand-in of its own and the example run as a user runs it: a scene, typed commands, its output.</summary>
public sealed class SceneRun : IDisposable
{
	public readonly string DataDir = Directory.CreateTempSubdirectory("app-data").FullName;
	public readonly string ServerDir = Directory.CreateTempSubdirectory("server-data").FullName;
	public readonly string ServerUrl;
	readonly WebApplication m_server;

	// a new user's first steps: the two tutorial pages, the empty slot, the first beard, capture, and the photo is saved
	public static readonly string[] TakePhoto = { "tap 384 600", "tap 384 600", "tap 190 450", "wait 1", "tap 199 315", "wait 1", "tap 384 1200", "wait 3" };

	public SceneRun()
	{
		m_server = BackendServer.Build(0, ServerDir);
		m_server.StartAsync().Wait();
		// ServerUrl is read only after the server has started, and each session's APP_SERVER_URL
		// points at it.
		ServerUrl = m_server.Urls.First();
	}

	public string Run(string scene, params string[] commands)
	{
		// The using block kills the process if Quit fails before it exits.
		using (Session session = Start(scene))
		{
			session.Send(commands);
			return session.Quit();
		}
	}

	public Session Start(string scene, params string[] options) { return new Session(this, scene, options); }

	public sealed class Session : IDisposable
	{
		readonly Process m_process;
		/// <summary>
		/// m_output keeps every line for Output, and m_lines is a queue that Screen consumes.
		/// </summary>
		readonly List<string> m_output = new List<string>();
		readonly BlockingCollection<string> m_lines = new BlockingCollection<string>();

		public Session(SceneRun run, string scene, string[] options)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
			start.ArgumentList.Add(scene);
			foreach (string option in options)
				start.ArgumentList.Add(option);
			start.Environment["APP_SERVER_URL"] = run.ServerUrl;
			start.Environment["APP_DATA_DIR"] = run.DataDir;
			m_process = Process.Start(start);
			// The handler runs on another thread, so m_output is locked against Output reading it
			// concurrently.
			m_process.OutputDataReceived += (sender, e) =>
			{
				// A null line marks the end of the stream, and completing the queue lets a waiting
				// Screen stop instead of blocking forever.
				if (e.Data == null)
				{
					m_lines.CompleteAdding();
					return;
				}
				lock (m_output)
					m_output.Add(e.Data);
				m_lines.Add(e.Data);
			};
			m_process.BeginOutputReadLine();
		}

		public void Send(params string[] commands)
		{
			foreach (string command in commands)
				m_process.StandardInput.WriteLine(command);
			// Flushing hands the commands to the process at once rather than when the buffer
			// fills.
			m_process.StandardInput.Flush();
		}

		/// <summary>What `screen` prints now.</summary>
		public List<string> Screen()
		{
			Send("screen");
			List<string> screen = null;
			// Queued lines before the next "screen" marker are dropped from the queue but stay in
			// Output. The lines between that marker and "end" are returned.
			foreach (string line in m_lines.GetConsumingEnumerable())
			{
				if (line == "screen")
					screen = new List<string>();
				else if (line == "end" && screen != null)
					return screen;
				else if (screen != null)
					screen.Add(line);
			}
			// The stream ended before a complete screen arrived.
			throw new Xunit.Sdk.XunitException("the example ended:\n" + Output());
		}

		public string Output()
		{
			lock (m_output)
				return string.Join("\n", m_output);
		}

		public string Quit()
		{
			// Closing input after "quit" also ends a process that is still waiting to read a
			// command.
			Send("quit");
			m_process.StandardInput.Close();
			// The process gets 120000 ms, two minutes, to end. The untimed WaitForExit then also
			// waits until all redirected output has been handled, so Output is complete.
			Assert.True(m_process.WaitForExit(120000), "the example did not end");
			m_process.WaitForExit();
			return Output();
		}

		public void Dispose()
		{
			// A process is still running here only if Quit was never reached, for example after a
			// failed assertion.
			if (!m_process.HasExited)
				m_process.Kill();
			m_process.Dispose();
		}
	}

	/// <summary>The lines of each `screen` in the output.</summary>
	public static List<List<string>> Screens(string output)
	{
		List<List<string>> screens = new List<List<string>>();
		// Lines before the first "screen" are skipped. After it, only texture, label and quad
		// lines are kept, so "end" and other output are dropped.
		foreach (string line in output.Split('\n'))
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
		// The multipart form carries name, userid and the image under fileUpload as photo.jpg, and
		// the response body is returned as sent.
		MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent("TestName"), "name" }, { new StringContent(userId), "userid" }, { new ByteArrayContent(image), "fileUpload", "photo.jpg" } };
		return Post("/apppweek/uploadimg.php", form);
	}

	public string Like(string id) { return Post("/apppweek/increaseimglikes.php", new FormUrlEncodedContent(new Dictionary<string, string> { { "id", id } })); }
	public string Get(string path) { return new HttpClient().GetStringAsync(ServerUrl + path).Result; }
	/// <summary>
	/// Each call makes a new HttpClient and blocks on .Result, so these helpers are synchronous.
	/// </summary>
	public string Post(string path, HttpContent content) { return new HttpClient().PostAsync(ServerUrl + path, content).Result.Content.ReadAsStringAsync().Result; }

	/// <summary>The app's stored preferences, as the example saved them.</summary>
	public string Prefs() { return File.ReadAllText(Path.Combine(DataDir, "playerprefs.json")); }

	/// <summary>Starts the app as a returning user: preferences as given (JSON of ints and strings).</summary>
	public void SetPrefs(string intsJson, string stringsJson)
	{
		// Both arguments are spliced in unchanged, so each must already be a valid JSON object.
		File.WriteAllText(Path.Combine(DataDir, "playerprefs.json"), "{\"ints\":" + intsJson + ",\"strings\":" + stringsJson + "}");
	}

	public void Dispose()
	{
		// The backend is stopped before the directories it may still use are deleted.
		m_server.StopAsync().Wait();
		Directory.Delete(DataDir, true);
		Directory.Delete(ServerDir, true);
	}
}
