using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using ElteBex;
using QuabeNex;
using Xunit;

/// <summary>
/// A client link as the GUI (8326) and the viewers (8327) open it: the project's CommunicationSocket,
/// with what arrives collected for the test to wait on.
/// </summary>
class TestLink : IDisposable
{
    public readonly CommunicationSocket cs;
    private readonly BlockingCollection<object> received = new BlockingCollection<object>();
    public readonly List<object> seen = new List<object>();

    public TestLink(int port)
    {
        cs = new CommunicationSocket(0xFF, "127.0.0.1", port, 130);
        // Up to 50 tries, 200 ms apart, while the server starts.
        for (int i = 0; i < 50 && cs.Open() != ComErrCodes.ComOk; i++)
            Thread.Sleep(200);
        Thread reader = new Thread(() =>
        {
            while (cs.IsOpen())
            {
                CanMsg msg;
                ComErrCodes rc = cs.Read(out msg);
                object obj = msg;
                // Class messages are queued as the objects built from them, so Next<T> can match
                // them by type. Other frames are queued as CanMsg, error frames included.
                if (msg is CanClassMsg)
                    ((CanClassMsg)msg).buildObjectFromClassMsg(out obj);
                received.Add(obj);
                // The closing frame is queued first, so a waiting test sees why the link ended.
                if (rc == ComErrCodes.ComConnectionClosed)
                    break;
            }
        });
        // A background thread, so an open link does not keep the test process alive.
        reader.IsBackground = true;
        reader.Start();
    }

    public void Send(object obj)
    {
        Assert.Equal(ComErrCodes.ComOk, cs.Write(MuxServerCmd.buildClassMsg(obj)));
    }

    /// <summary>
    /// Takes items in order until one is a T that matches. Skipped items leave the queue and are
    /// kept in seen. ms limits the whole wait, not each item.
    /// </summary>
    public T Next<T>(Func<T, bool> match = null, int ms = 15000) where T : class
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        object obj;
        // The time left is recomputed on each pass. Math.Max keeps it at 0 after the deadline; a
        // negative timeout would mean waiting forever at -1 and an exception below that.
        while (received.TryTake(out obj, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
        {
            seen.Add(obj);
            T t = obj as T;
            if (t != null && (match == null || match(t)))
                return t;
        }
        // Lists everything seen: frames as type, ID, error and up to the first 8 data bytes, other
        // items by type name.
        throw new TimeoutException("no " + typeof(T).Name + " arrived; seen: " + string.Join(", ", seen.Select(o => o is CanMsg ? ((CanMsg)o).comType + " " + ((CanMsg)o).ID + " " + ((CanMsg)o).err + " " + BitConverter.ToString(((CanMsg)o).DATA, 0, Math.Min(8, ((CanMsg)o).DATA.Length)) : o.GetType().Name)));
    }

    public void Dispose()
    {
        cs.Close();
    }
}

/// <summary>
/// The console QuabeNex as a user starts it, hosting the one MuxSrv of the test run
/// (ports 8326/8327 are fixed).
/// </summary>
public class ServerFixture
{
    public readonly MuxSrv server;
    public Form1 console;
    public readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Config and logs left by earlier runs are removed, so the server starts from defaults and
    /// LogText reads only this run's log.
    /// </summary>
    public ServerFixture()
    {
        foreach (string dir in new[] { "config", "logs" })
            if (Directory.Exists(Path.Combine(baseDir, dir)))
                Directory.Delete(Path.Combine(baseDir, dir), true);
        // the server runs on German systems: its log file names hold the German short date
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        // The culture is set before the window thread starts, so its threads take it.
        console = UiThread.Show(() => new Form1());
        // Waits up to 15 s for the start line in the server log.
        Assert.True(WaitFor(() => LogText().Contains(" Started")), "server did not start");
        server = Field<MuxSrv>("guiOptions");
    }

    private ViewerFixture viewer;

    /// <summary>The viewer, started on the console's window thread when a test first needs it.</summary>
    public ViewerFixture Viewer
    {
        // The lock keeps two test classes from starting two viewers.
        get { lock (this) return viewer ?? (viewer = new ViewerFixture()); }
    }

    /// <summary>Runs on the console's window thread.</summary>
    public T OnWindow<T>(Func<T> func)
    {
        // Control.Invoke returns object, hence the Func<object> and the cast. The call waits until
        // the window thread has run func.
        return (T)console.Invoke(new Func<object>(() => func()));
    }

    /// <summary>A private field of the console, read on its window thread.</summary>
    public T Field<T>(string name)
    {
        FieldInfo field = typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        return (T)console.Invoke(new Func<object>(() => field.GetValue(console)));
    }

    public string LogText()
    {
        string logs = Path.Combine(baseDir, "logs");
        if (!Directory.Exists(logs))
            return "";
        // Every serverOut file is read, because the file name holds the date and can change during
        // a run.
        return string.Concat(Directory.GetFiles(logs, "serverOut*").Select(f =>
        {
            // FileShare.ReadWrite is needed because the server keeps the log open for writing; a
            // plain read open would fail.
            using (StreamReader r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return r.ReadToEnd();
        }));
    }

    public static bool WaitFor(Func<bool> condition, int ms = 15000)
    {
        for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(100))
            if (condition())
                return true;
        // A last check after the deadline, so a condition that became true during the final sleep
        // is not lost.
        return condition();
    }

}

/// <summary>
/// The one window thread of the test run (Mono's Windows Forms runs one message loop a process):
/// the first form runs as the main form, as its program starts it; later ones are shown on its thread.
/// </summary>
static class UiThread
{
    private static Form main;

    /// <summary>
    /// The first call runs its form as the main form on a new STA thread and waits until it has
    /// loaded. Later forms are created and shown on that same thread.
    /// </summary>
    public static T Show<T>(Func<T> create) where T : Form
    {
        // Keeps two first calls from starting two message loops.
        lock (typeof(UiThread))
        {
            if (main == null)
            {
                ManualResetEvent loaded = new ManualResetEvent(false);
                Thread ui = new Thread(() =>
                {
                    main = create();
                    // Load is hooked before Application.Run raises it, so the signal cannot be
                    // missed.
                    main.Load += delegate { loaded.Set(); };
                    Application.Run(main);
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.IsBackground = true;
                ui.Start();
                // After Load the form has a handle, which the Invoke calls made later need.
                loaded.WaitOne();
                return (T)main;
            }
        }
        return (T)main.Invoke(new Func<object>(() =>
        {
            T form = create();
            form.Show();
            return form;
        }));
    }
}

/// <summary>
/// Tests in this collection share one ServerFixture and one GatewayFixture and never run at the
/// same time, which the fixed ports require.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture>, ICollectionFixture<GatewayFixture> { }
