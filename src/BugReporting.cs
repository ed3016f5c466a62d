/*
 * Shows a bug report form that pauses the game, and keeps a running log that it attaches to each
 * report. At startup the first instance hooks Unity's log event. The handler numbers each distinct
 * message, keeps every entry in memory and appends it to whichever of two files this session
 * writes. Submitting runs a coroutine that captures a reduced screenshot, serializes save data,
 * briefly closes the log stream to read both files, posts everything as a form and shows the
 * result in a progress window. The form's open state sets Time.timeScale on every frame.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steamworks;

public class BugReporting : MonoBehaviour
{
    private const string defaultSummary = "[Example] I died randomly";
    private const string defaultDescription = "Please write here any steps you can think of for how you think this may have happened, or any information about where you went, strange things you did, etc.\n\nThank you so much for your help! :)";
    private const string uploadSuccessMessage = "Thank you for your help!";
    private const string uploadFailMessage = "Upload failed. Please try again.";

    private const int maxSummaryLength = 50;
    private const int maxDescriptionLength = 350;
    /// <summary>
    /// Limits count characters, not bytes; RestrictLength cuts text before UTF-8 encoding, so
    /// multi-byte text can exceed this figure in bytes.
    /// </summary>
    private const int maxLogLength = 5000000;

    private string[] severitySelections = new string[] { "is a minor issue", "is an important issue", "prevents me from playing" };

    /// <summary>
    /// Static so the coroutine and OnGUI share it; reset to the sending text at the start of each
    /// submission.
    /// </summary>
    private static string uploadResultMessage = "Sending...";

    private const string fileName1 = "Log1.txt";
    private const string fileName2 = "Log2.txt";
    /// <summary>
    /// Set once by StartLogging to the file written this session; the other of the two names then
    /// holds the previous session's log.
    /// </summary>
    private static string currentLogFilename = string.Empty;
    /// <summary>
    /// Opened in StartLogging, closed and nulled while a submission reads the files, then reopened
    /// for append; OnLogMessage skips file writes while it is null.
    /// </summary>
    private static System.IO.FileStream logFileStream;

    public static BugReporting Instance { get; private set; }
    /// <summary>
    /// True only while the report form is open; the sending progress window alone doesn't count.
    /// </summary>
    public static bool Shown { get { return Instance != null && Instance.show; } }

    private const string url = "http://reports.example/bugreporting/send_report.php";
    private const int screenshotHeight = 360;

    public GUISkin guiSkin;

    private bool show = false;
    private string summary = string.Empty;
    private string description = string.Empty;
    private int severityIndex = 0;

    private bool showProgress = false;
    /// <summary>
    /// Set while an upload is in flight so ShowUI can show its progress; while it is null the bar
    /// stays at zero.
    /// </summary>
    private WWW request = null;

    private Vector2 scrollPosition = Vector2.zero;

    // Other scripts can use this static class to log to the attached bug report.
    private static List<string> logMessages;

    // Live messages only appear in Development builds and are limited to the last ser of messages.
    private static List<string> liveMessages;

    /// <summary>
    /// Next number given to a message text not seen before; starts at zero and only grows.
    /// </summary>
    private static int messageIndex;
    /// <summary>
    /// Maps the full text (message plus stack trace) to the number it was first logged under, so
    /// repeats can refer back to it.
    /// </summary>
    private static Dictionary<string, int> savedMessages;

    private void Awake()
    {
        // Only the first instance registers as Instance and starts logging; StartLogging also
        // checks logMessages, so the handler is added once per run.
        if (Instance == null)
        {
            Instance = this;

            StartLogging();

            ResetUI();
        }
    }

    private void Update()
    {
        UpdateUI();
    }

    private void OnGUI()
    {
        GUI.skin = guiSkin;

        ShowUI();
    }

    private void UpdateUI()
    {
        // The key opens the form only when it is closed and no uGUI InputField has focus, so
        // typing a B into a text box elsewhere doesn't open it. An open pause panel is closed so
        // both don't show at once.
        if (Input.GetKeyDown(KeyCode.B) && show == false)
        {
            bool foundActiveInputField = false;
            UnityEngine.UI.InputField[] inputFields = FindObjectsOfType<UnityEngine.UI.InputField>();
            foreach (UnityEngine.UI.InputField inputField in inputFields)
            {
                if (inputField.isFocused)
                {
                    foundActiveInputField = true;
                    Debug.Log("Found active inputField: " + inputField.gameObject.name);
                    break;
                }
            }

            if (!foundActiveInputField)
            {
                show = true;

                if (UIManager.Instance.pausePanel.gameObject.activeSelf)
                {
                    UIManager.ClosePausePanel();
                }
            }
        }

        // Runs every frame, so the pause follows show within a frame of it changing, including
        // after Close or Submit in OnGUI.
        Refresh();
    }

    public void Open()
    {
        show = true;

        print("Open: " + show);
        Refresh();
    }

    private void Refresh()
    {
        // Sets game time to 0 while the form is open and to 1 otherwise; since Update calls this
        // every frame, any other timeScale value set while this object is active is replaced.
        Time.timeScale = show ? 0 : 1;
    }

    private void ShowUI()
    {
        // The progress window takes priority; show is already false while sending, and a failed
        // upload sets it back through Open.
        if (showProgress == true)
        {
            // Half the screen size is the screen centre, and subtracting half the window size
            // centres the window, e.g. on 1920x1080 the 400x146 box starts at (760, 467).
            Vector2 displaySize = new Vector2(Screen.width, Screen.height) / 2;
            Vector2 windowSize = new Vector2(400, 146);
            GUILayout.BeginArea(new Rect(displaySize - windowSize / 2, windowSize), "Sending report", GUI.skin.GetStyle("Window"));

            GUILayout.BeginVertical();
            float progress = 0f;
            if (request != null)
            {
                progress = request.uploadProgress;
            }

            GUILayout.HorizontalSlider(progress, 0f, 1f);

            GUILayout.Label(uploadResultMessage, GUI.skin.GetStyle("CenteredLabel"));
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
        else if (show == true)
        {
            Vector2 displaySize = new Vector2(Screen.width, Screen.height) / 2;
            Vector2 windowSize = new Vector2(400, 600);
            GUILayout.BeginArea(new Rect(displaySize - windowSize / 2, windowSize), "Report a bug", GUI.skin.GetStyle("Window"));

            GUILayout.BeginVertical();
            {
                // Over-long text is only flagged in red here; the fields accept any length and the
                // excess is cut off at submission.
                if (summary.Length > maxSummaryLength)
                {
                    GUI.color = Color.red;
                }
                GUILayout.Label("Summary (" + summary.Length + " / " + maxSummaryLength + ")");
                GUI.color = Color.white;

                summary = GUILayout.TextField(summary);

                GUILayout.Label("The bug I'm reporting");
                severityIndex = GUILayout.SelectionGrid(severityIndex, severitySelections, 1, "Toggle");

                if (description.Length > maxDescriptionLength)
                {
                    GUI.color = Color.red;
                }
                GUILayout.Label("Description (" + description.Length + " / " + maxDescriptionLength + ")");
                GUI.color = Color.white;
                scrollPosition = GUILayout.BeginScrollView(scrollPosition);
                description = GUILayout.TextArea(description);
                GUILayout.EndScrollView();

                GUILayout.Label("A screenshot and logging information will be sent with the report.");

                GUILayout.BeginHorizontal();
                if (GUILayout.Button("Close"))
                {
                    show = false;
                }
                if (GUILayout.Button("Submit"))
                {
                    // StartCoroutine runs the coroutine only up to its first yield here, so the
                    // form is hidden on the next line before any capture happens.
                    Submit();
                    show = false;
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
    }

    /// <summary>
    /// Called at startup and after a successful upload; a failed upload keeps the player's text so
    /// it can be resent.
    /// </summary>
    private void ResetUI()
    {
        summary = defaultSummary;
        description = defaultDescription;
        severityIndex = 0;
    }

    private void Submit()
    {
        StartCoroutine(SubmissionCoroutine());
    }

    private IEnumerator SubmissionCoroutine()
    {
        uploadResultMessage = "Sending...";
        // ReadPixels in TakeScreenshot reads the current render target, so this waits for the
        // frame to finish rendering first.
        yield return new WaitForEndOfFrame();

        // Get game state.
        byte[] screenshotData = TakeScreenshot();

        string saveData = string.Empty;
        // Save data is sent as an empty string when there is no gsd object.
        if (SaveManager.Instance.gsd != null)
        {
            
            saveData = JsonConvert.SerializeObject(SaveManager.Instance.gsd, Formatting.Indented);
        }

        // Read the log file.
        string currentLogFile = string.Empty;
        string previousLogFile = string.Empty;
        try
        {
            // Close file stream so we can read the files.
            if (logFileStream != null)
            {
                // The stream holds the current file open for writing, so it is released before
                // reading; messages logged until it is reopened go only to the in-memory list.
                logFileStream.Close();
                logFileStream.Dispose();
                logFileStream = null;
            }

            // The previous file is whichever of the two names is not current, e.g. a current
            // Log1.txt makes Log2.txt the previous one.
            string previousLogFilename = fileName1;
            if (currentLogFilename == fileName1)
            {
                previousLogFilename = fileName2;
            }

            if (File.Exists(currentLogFilename))
            {
                using (StreamReader reader = new StreamReader(currentLogFilename))
                {
                    currentLogFile = reader.ReadToEnd();
                }
            }

            if (File.Exists(previousLogFilename))
            {
                using (StreamReader reader = new StreamReader(previousLogFilename))
                {
                    previousLogFile = reader.ReadToEnd();
                }
            }
        }
        catch (System.Exception e)
        {
            // A read failure leaves the affected text empty, and the report is still sent.
            Debug.LogError("Problem reading log files.\n" + e.Message);
        }

        // Create the upload form.
        WWWForm form = new WWWForm();
        
        // Add fields for data we'll send.
        form.AddField("summary", RestrictLength(summary, maxSummaryLength));
        // The chosen severity finishes the opening sentence, and the status block from
        // GetStatusInfo is appended after the player's text.
        form.AddField("description", "The bug I'm reporting " + severitySelections[severityIndex] + ".\n\n" + RestrictLength(description, maxDescriptionLength) + "\n\n" + GetStatusInfo());
        form.AddBinaryData("log", System.Text.Encoding.UTF8.GetBytes(RestrictLength(GetLog(), maxLogLength)));
        form.AddBinaryData("currentLogFile", System.Text.Encoding.UTF8.GetBytes(RestrictLength(currentLogFile, maxLogLength)));
        form.AddBinaryData("previousLogFile", System.Text.Encoding.UTF8.GetBytes(RestrictLength(previousLogFile, maxLogLength)));
        form.AddBinaryData("screenshot", screenshotData);
        form.AddBinaryData("savedata", System.Text.Encoding.UTF8.GetBytes(saveData));

        // Reopen log file.
        logFileStream = System.IO.File.Open(currentLogFilename, FileMode.Append, FileAccess.Write);

        // Yielding this request below resumes the coroutine once the post finishes, whether it
        // succeeded or failed.
        request = new WWW(url, form);
        showProgress = true;

        // Wait until the post is complete
        yield return request;

        // An empty or null error string counts as success, whatever the response text says.
        bool success = true;
        if (string.IsNullOrEmpty(request.error))
        {
            ResetUI();
            uploadResultMessage = uploadSuccessMessage;
            Instance.Refresh();

            Debug.Log("[BugReporting] Submission response: \n" + request.text);
        }
        else
        {
            success = false;

            uploadResultMessage = uploadFailMessage;
            Instance.Refresh();

            Debug.LogError("[BugReporting] Submission failed: \n" + request.error);
        }

        // Keeps the result message visible for two seconds before the progress window hides; on
        // failure the form then reopens with the old text.
        yield return new WaitForSeconds(2f);

        // Done!
        request.Dispose();
        request = null;
        showProgress = false;

        if (!success)
        {
            Instance.Open();
        }
    }

    private string RestrictLength(string str, int maxLength)
    {
        // Keeps the first maxLength characters; shorter text, including empty text, is returned
        // unchanged.
        if (str.Length > maxLength)
        {
            str = str.Substring(0, maxLength);
        }
        return str;
    }

    private string GetStatusInfo()
    {
        // The build date comes from the assembly version: Build counts days and Revision counts
        // two-second steps after the start date set on the next line. For example, Build 10 and
        // Revision 1800 give ten days plus 3600 seconds, one hour into the eleventh day.
        System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        System.DateTime dtDateTime = new System.DateTime(2000, 1, 1, 0, 0, 0);
        System.TimeSpan timeDelta = new System.TimeSpan(version.Build, 0, 0, version.Revision * 2);
        System.DateTime buildDate = dtDateTime.Add(timeDelta);

        string joystickNames = string.Empty;
        // Each name is followed by " - ", so two pads give "A - B - " and none gives an empty
        // string.
        if (ReInput.controllers.GetJoystickNames() != null)
        {
            foreach (string name in ReInput.controllers.GetJoystickNames())
            {
                joystickNames += name + " - ";
            }
        }

        string steamProfileURL = "Not running Steam.";
        // Only an InvalidOperationException from the Steam call is caught, which keeps the
        // fallback text; other exceptions propagate.
        try
        {
            steamProfileURL = "http://steamcommunity.com/profiles/" + SteamUser.GetSteamID();
        }
        catch(System.InvalidOperationException)
        { }

        // Product, build and player details come first, then platform details; each value sits on
        // its own line with a two-space indent.
        string info =
            Application.productName + "\n" +
            Application.companyName + "\n" +
            "  Built on: " + buildDate.ToString() + "\n" +
            "  Unity version: " + Application.unityVersion + "\n" +
            "  Game version: " + GameManager.Instance.gameVersion.versionNumber + "\n" +
            "  Steam ID: " + steamProfileURL + "\n" +
            "  Loaded level: " + Application.loadedLevelName + "\n" +
            "  Connected Joysticks: " + joystickNames + "\n" +
            "  Online multiplayer: " + (GameSync.instance == null ? "off" : "on") + "\n" +
            "Platform info\n" +
            "  Operating system: " + SystemInfo.operatingSystem + "\n" +
            "  Device model: " + SystemInfo.deviceModel + "\n" +
            "  Device type: " + SystemInfo.deviceType + "\n" +
            "  Device unique identifier: " + SystemInfo.deviceUniqueIdentifier + "\n" +
            "  Processor count: " + SystemInfo.processorCount + "\n" +
            "  Processor type: " + SystemInfo.processorType + "\n" +
            "  Memory size: " + SystemInfo.systemMemorySize + "\n" +
            "  Graphics device name: " + SystemInfo.graphicsDeviceName + "\n" +
            "  Graphics device type: " + SystemInfo.graphicsDeviceType + "\n" +
            "  Graphics device identifier: " + SystemInfo.graphicsDeviceID + "\n" +
            "  Graphics device vendor: " + SystemInfo.graphicsDeviceVendor + "\n" +
            "  Graphics device vendor id: " + SystemInfo.graphicsDeviceVendorID + "\n" +
            "  Graphics memory size: " + SystemInfo.graphicsMemorySize + "\n" +
			"  Graphics multi threaded: " + SystemInfo.graphicsMultiThreaded + "\n" +
            "  Graphics shader level: " + SystemInfo.graphicsShaderLevel + "\n";
            
        return info;
    }

    /// <summary>
    /// Dumps every root object and its descendants depth first as indented text, listing each
    /// component's public fields.
    /// </summary>
    private string GetSceneState()
    {
        List<string> output = new List<string>();

        // Keeping only parentless transforms makes each hierarchy start once at its root; the
        // recursion then reaches the children.
        Transform[] transforms = FindObjectsOfType<Transform>();
        foreach (Transform transform in transforms)
        {
            if (transform.parent == null)
            {
                DumpGameObject(output, string.Empty, transform.gameObject);
            }
        }

        return string.Join(string.Empty, output.ToArray());
    }

    private void DumpGameObject(List<string> output, string indent, GameObject gameObject)
    {
        output.Add(indent + "[GameObject] " + gameObject.name + "\n");
        Component[] components = gameObject.GetComponents<Component>();
        foreach (Component component in components)
        {
            DumpComponent(output, indent + "  ", component);
        }

        // Each level adds two spaces, so a grandchild is indented four spaces and its components
        // six.
        foreach (Transform childTransform in gameObject.transform)
        {
            DumpGameObject(output, indent + "  ", childTransform.gameObject);
        }
    }

    private void DumpComponent(List<string> output, string indent, Component component)
    {
        output.Add(indent + "[" + component.GetType().Name + "]\n");

        // GetFields with no arguments returns public fields only, so non-public fields are not
        // listed.
        System.Reflection.FieldInfo[] fieldInfos = component.GetType().GetFields();
        foreach (System.Reflection.FieldInfo field in fieldInfos)
        {
            output.Add(indent + "  " + field.Name + ": " + field.GetValue(component) + "\n");
        }
    }

    private byte[] TakeScreenshot()
    {
        Texture2D fullSizedTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        fullSizedTexture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
        fullSizedTexture.Apply();

        // Width keeps the screen's aspect ratio at a fixed height: 1920x1080 gives 360 * 1920 /
        // 1080 = 640. Multiplying before dividing avoids losing precision to integer division.
        int width = screenshotHeight * Screen.width / Screen.height;
        Texture2D smallerTexture = new Texture2D(width, screenshotHeight, TextureFormat.RGB24, false);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < screenshotHeight; y++)
            {
                // Samples the full texture at each target pixel's centre in normalized
                // coordinates, so bilinear filtering blends the source pixels around it.
                smallerTexture.SetPixel(x, y, fullSizedTexture.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / screenshotHeight));
            }
        }
        smallerTexture.Apply();

        // Encode texture into PNG
        byte[] bytes = smallerTexture.EncodeToPNG();

        // Cleanup texture.
        Destroy(fullSizedTexture);
        // Both textures are native Unity objects and are destroyed here so each report doesn't
        // keep them in memory.
        Destroy(smallerTexture);

        return bytes;
    }

    private static void StartLogging()
    {
        // Set up logging.
        if (logMessages == null)
        {
            logMessages = new List<string>();
            savedMessages = new Dictionary<string, int>();
            messageIndex = 0;
            Application.logMessageReceived += OnLogMessage;

            currentLogFilename = string.Empty;
            // A missing Log1.txt is used first, then a missing Log2.txt; when both exist the one
            // with the older last write time is overwritten, so the newer one survives as the
            // previous session's log.
            if (!File.Exists(fileName1))
            {
                currentLogFilename = fileName1;
            }
            else if (!File.Exists(fileName2))
            {
                currentLogFilename = fileName2;
            }
            else if (File.GetLastWriteTime(fileName1) < File.GetLastWriteTime(fileName2))
            {
                currentLogFilename = fileName1;
            }
            else
            {
                currentLogFilename = fileName2;
            }

            // Deleting first makes the session's file start empty; OpenOrCreate alone would write
            // over the old bytes from the start and leave any longer tail.
            File.Delete(currentLogFilename);
            // FileShare.Read lets other processes read the file while the game writes it.
            logFileStream = File.Open(currentLogFilename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
            Debug.Log("BugReporting: started monitoring log messages. Outputting to file " + currentLogFilename);
        }
    }

    private static string GetLog()
    {
        // Joins the in-memory entries without separators, since each entry already ends with its
        // own line breaks.
        return string.Join(string.Empty, logMessages.ToArray());
    }

    // Only to be used by development.
    private static void ClearLog()
    {
        savedMessages.Clear();
        logMessages.Clear();
    }

    // Allows for a live log feed. Useful for cutscene debugging.
    public static void LogLive(string message)
    {
        // Only debug builds keep the last 25 messages in memory; every build still logs a warning,
        // which OnLogMessage records like any other entry.
        if (Debug.isDebugBuild)
        {
            if (liveMessages == null)
            {
                liveMessages = new List<string>();
            }

            liveMessages.Add(message);

            while (liveMessages.Count > 25)
            {
                liveMessages.RemoveAt(0);
            }
        }

        Debug.LogWarning("LogLive: " + message);
    }

    private static void OnLogMessage(string message, string stackTrace, LogType type)
    {
        // The header is the log type followed by the UTC time in year-month-day hour:minute:second
        // form.
        string info = type.ToString() + " " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        string overallMessage = message + "\n";
        if (!string.IsNullOrEmpty(stackTrace))
        {
            overallMessage += "Stack trace: " + stackTrace;
        }

        // Check if we've seen the message before to eliminate duplicates.
        if (savedMessages.ContainsKey(overallMessage))
        {
            // A repeat is written as "#" plus the first entry's number and only the message text,
            // e.g. a message first logged as "##3" is later written as "#3" with no stack trace.
            string outputMessage = "#" + savedMessages[overallMessage] + " " + info + "\n" + message + "\n";
            logMessages.Add(outputMessage);

            if (logFileStream != null)
            {
                byte[] outputBytes = System.Text.Encoding.UTF8.GetBytes(outputMessage);
                logFileStream.Write(outputBytes, 0, outputBytes.Length);
            }
        }
        else
        {
            // New message. Log it.
            savedMessages[overallMessage] = messageIndex;
            // First occurrences use "##" and carry the stack trace, which lets a later "#N" repeat
            // be matched to them.
            string outputMessage = "##" + messageIndex + " " + info + "\n" + overallMessage;
            logMessages.Add(outputMessage);
            messageIndex++;

            if (logFileStream != null)
            {
                byte[] outputBytes = System.Text.Encoding.UTF8.GetBytes(outputMessage);
                logFileStream.Write(outputBytes, 0, outputBytes.Length);
            }
        }

        // Both the file and the memory list get an extra line break after each entry; the file
        // write is one byte, the UTF-8 length of a newline.
        if (logFileStream != null)
        {
            // Write out a line break
            logFileStream.Write(System.Text.Encoding.UTF8.GetBytes("\n"), 0, "\n".Length);
        }

        logMessages.Add("\n");
    }

    private void OnDestroy()
    {
        // The first instance closes the session's log file when it is destroyed.
        if (Instance == this && logFileStream != null)
        {
            logFileStream.Close();
            logFileStream = null;
        }
    }
}
