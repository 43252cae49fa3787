using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

public class HierarchyManager : MonoBehaviour
{
    public const string All = "ALL";

    static HierarchyManager _instance = null;
    public static HierarchyManager Instance { get { return _instance; } }

    public int timeout = 30;

    protected IHierarchySocketCommunication socket;
    protected ConcurrentQueue<IAutomationServerResponse> callback = new ConcurrentQueue<IAutomationServerResponse>();
    protected CoordinatesCalculator calculator = new CoordinatesCalculator();

    protected delegate IAutomationServerResponse factoryMethod(CoordinatesCalculator calculator, IAutomationServerResponse.ExecutionCallback callback, string message);
    protected Dictionary<string, factoryMethod> commandAbstractFactory = new Dictionary<string, factoryMethod>();

    public CoordinatesCalculator currentCalculator {
        get { return calculator; }
    }

    void Awake()
    {
        // A reloaded Bootstrap brings a second manager: the one serving keeps the port.
        if (_instance != null)
        {
            Destroy(this);
            return;
        }
        _instance = this;
        SetupCalculator();
        SetupAutomationServerCommands();
        socket = new HierarchySocketCommunicationServer(this);
        LookForConnections();
    }

    void Start()
    {
        // A release build switches the automation server off here; an automation build keeps it.
#if !AUTOMATION
        Destroy(this);
#endif
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
        if (socket != null)
        {
            socket.Close();
            socket = null;
        }
    }

    protected virtual void SetupAutomationServerCommands()
    {
        commandAbstractFactory[AutomationGetDeviceDimensionsCommand.Name] = AutomationGetDeviceDimensionsCommand.factory;
        commandAbstractFactory[AutomationRefreshCommand.Name] = AutomationRefreshCommand.factory;
        commandAbstractFactory[AutomationPingCommand.Name] = AutomationPingCommand.factory;
		commandAbstractFactory[AutomationWaitForObjectCommand.Name] = AutomationWaitForObjectCommand.factory;
        commandAbstractFactory[AutomationGetFiltersCommand.Name] = AutomationGetFiltersCommand.factory;
        commandAbstractFactory[AutomationGetIpidCommand.Name] = AutomationGetIpidCommand.factory;
        commandAbstractFactory[AutomationSetActiveServerCommand.Name] = AutomationSetActiveServerCommand.factory;
    }

    protected virtual void SetupCalculator() 
    {
        ICoordenateCalculatorCommand chain = new NodeCoordinateCalculator(calculator);
        chain = new MeshCoordinateCalculator(calculator, chain);  
        chain = new NGUICoordinateCalculator(calculator, chain);
        chain = new BoxColliderCoordinateCalculator(calculator, chain);
        chain = new UISpriteCoordinateCalculator(calculator, chain);
        chain = new UISliderCoordinateCalculator(calculator, chain);
        chain = new UILabelCoordinateCalculator(calculator, chain);
        chain = new UIToggleCoordinateCalculator(calculator, chain);
        chain = new GeometryFilterCoordinateCalculator(calculator, chain);
        //current order is NODE, MESH, NGUI, UICOLLIDERS, UISPRITES, UISLIDERS, UILABELS, UITOGGLES, GEO|COLLIDERS

        calculator.chain = chain;
    }

	public void LateUpdate()
	{
		// Commands arrive on the socket's thread and run here, on the main thread.
		IAutomationServerResponse command;
		while (callback.TryDequeue(out command))
		{
			StartCoroutine(command.Execute());
		}
	}

    /// <summary>
    /// Gives a driver timeout seconds to connect; with none connected by then the server closes.
    /// </summary>
    public void LookForConnections()
    {
        StartCoroutine(CloseWindow());
    }

    IEnumerator CloseWindow()
    {
        if (timeout < 0)
        {
            yield break;
        }
        yield return new WaitForSeconds(timeout);
        if (!socket.IsSocketActive())
        {
            socket.Close();
            socket = null;
            Destroy(this);
        }
    }

    public void TellServer(string message)
    {
        socket.SocketWrite(message);
    }

    /// <summary>
    /// The command's name is the text before the first ':'; the command reads its arguments from
    /// the whole line. It runs in the next LateUpdate, and its reply goes back through TellServer.
    /// </summary>
    public void ParseDriverCommand(string cmd)
    {
        factoryMethod factory;
        if (commandAbstractFactory.TryGetValue(cmd.Split(':')[0], out factory))
        {
            callback.Enqueue(factory(calculator, TellServer, cmd));
        }
        else
        {
            Debug.LogWarning("HierarchyManager.ParseDriverCommand unknown command: " + cmd);
        }
    }
}
