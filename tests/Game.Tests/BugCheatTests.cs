/*
 * Drives the bug-report form with simulated key presses, typed text and IMGUI clicks, and sends it
 * either to a report server on a loopback port or to nothing. It then checks the files the server
 * saved, or that the form came back. A further test presses a button of the cheat window. Fresh
 * resets the engine, empties a per-test folder and starts collecting log lines in the shared list.
 * Reporter builds the minimum GameManager, canvas and save manager the reporter needs. Press, Type
 * and Click each advance one frame after their input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The bug-report form used through the IMGUI (typed text, Tab, clicks) and sent to the report server on this
// machine; the cheat window's buttons.
public class BugCheatTests
{
	// The game's requests follow the HTTP proxy setting; the process keeps the first one, so one local port serves all tests.
	static readonly int Port = FreePort();
	/// <summary>
	/// Shared by every test and cleared in Fresh; holds each logged message as "type: text",
	/// without stack traces.
	/// </summary>
	static readonly List<string> log = new List<string>();

	/// <summary>
	/// Binding port 0 lets the OS choose a free port; the listener is stopped at once so the report
	/// server can bind that same port later.
	/// </summary>
	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
		return port;
	}

	static string Fresh(string name)
	{
		Engine.Reset();
		string dir = Path.Combine(AppContext.BaseDirectory, "BugCheat", name);
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		PlayerHost.Host.Prepare(dir);
		log.Clear();
		Application.logMessageReceived += (text, stack, type) => log.Add(type + ": " + text);
		return dir;
	}

	// The GameManager through the first part of its Start, the canvas's pause panel, the save manager and a fresh reporter.
	static BugReporting Reporter()
	{
		GameManager gm = CoreJobsTests.NewGameManager(GameMode.Release);
		Engine.Step();
		gm.StopAllCoroutines();
		var canvas = new GameObject("Canvas");
		canvas.SetActive(false);
		UIManager ui = canvas.AddComponent<UIManager>();
		ui.pausePanel = canvas.AddComponent<PausePanel>();
		// UIManager's static instance is private, so it is set by reflection; the canvas stays
		// inactive, so UIManager.Instance returns this component without its Awake having run.
		typeof(UIManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ui);
		SaveManager.Instance = canvas.AddComponent<SaveManager>();
		return EndOnlineTests.BugReporter();
	}

	static void Press(KeyCode key, string typed = "")
	{
		// The key is held for exactly one step, with the typed text delivered in that same frame,
		// then released without a further step.
		Input.SetKey(key, true);
		Input.Type(typed);
		Engine.Step();
		Input.SetKey(key, false);
	}

	static void Type(string text)
	{
		Input.Type(text);
		Engine.Step();
	}

	static void Click(string label)
	{
		GUI.Click(label);
		Engine.Step();
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public async System.Threading.Tasks.Task Report_TypedInTheFormIsSavedByTheServerWithItsSummaryCutOrTheFormComesBack(bool serverUp)
	{
		string dir = Fresh("Report" + serverUp);
		// With serverUp false nothing listens on the proxy port, so the submission has no server
		// to reach.
		var server = serverUp ? ReportServer.Program.Start(Port, Path.Combine(dir, "Reports")) : null;
		try
		{
			Reporter();
			const string summary = "The door in the hub stays shut when I walk into it twice";
			Press(KeyCode.B, "b");
			Type("\t");
			Type(summary);
			Type("\tIt stays shut.");
			Click("prevents me from playing");
			Click("Submit");
			Assert.False(BugReporting.Shown);
			// The awaited log line differs by case: the server's saved-report response, or the
			// submission-failed error.
			string result = serverUp ? "Log: [BugReporting] Submission response: \nReport saved as report1" : "Error: [BugReporting] Submission failed: \n";
			// The request runs outside the frame loop, so this polls up to 1000 frames with a 5 ms
			// sleep after each until the result line is logged.
			for (int i = 0; i < 1000 && !log.Exists(l => l.StartsWith(result)); i++) { Engine.Step(); Thread.Sleep(5); }
			Engine.RunFrames(125);

			Assert.Equal(!serverUp, BugReporting.Shown);
			if (!serverUp)
			{
				Assert.Contains("field " + summary, GUI.drawn);
				return;
			}
			string report = Path.Combine(dir, "Reports", "report1");
			// The summary typed is 56 characters; the saved one holds only its first 50, ending at
			// "walk into it".
			Assert.Equal(summary.Substring(0, 50), File.ReadAllText(Path.Combine(report, "summary.txt")));
			Assert.StartsWith("The bug I'm reporting prevents me from playing.\n\nIt stays shut.\n\n", File.ReadAllText(Path.Combine(report, "description.txt")));
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(report, "screenshot.png"))[..4]);
			Assert.Contains("started monitoring log messages", File.ReadAllText(Path.Combine(report, "log.txt")));
		}
		finally
		{
			// Stops the server even when an assertion above has thrown, so the port is free for
			// the next case.
			if (server != null) await server.StopAsync();
		}
	}

	[Fact]
	public void Report_BWhileATextFieldHasFocusDoesNotOpenTheForm()
	{
		Fresh("Focused");
		Reporter();
		// An active InputField named PlayerName makes the reporter log it and ignore the B press.
		InputField name = new GameObject("PlayerName").AddComponent<InputField>();
		name.ActivateInputField();
		Press(KeyCode.B, "b");
		Assert.False(BugReporting.Shown);
		Assert.Contains("Log: Found active inputField: PlayerName", log);
	}

	[Fact]
	public void Cheats_AButtonOfTheWindowRunsItsCheat()
	{
		Fresh("Cheat");
		GameManager gm = CoreJobsTests.NewGameManager(GameMode.Development);
		Engine.Step();
		gm.StopAllCoroutines();
		new GameObject("CalendarLogic").AddComponent<CalendarLogic>();
		var wolf = new GameObject("Wolf");
		wolf.tag = "Enemy";
		Press(KeyCode.BackQuote);
		Click("Kill All Enemies");
		// Unity's overloaded == treats a destroyed object as null, so this confirms the cheat
		// destroyed the Enemy-tagged object.
		Assert.True(wolf == null);
	}
}
