using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HierarchyManager : MonoBehaviour
{
    public const string All = "ALL";

    static HierarchyManager _instance = null;
    public static HierarchyManager Instance { get { return _instance; } }

    public int timeout = 30;

    protected IHierarchySocketCommunication socket;
    protected IAutomationServerResponse callback;
    protected CoordinatesCalculator calculator = new CoordinatesCalculator();

    protected delegate IAutomationServerResponse factoryMethod(CoordinatesCalculator calculator, IAutomationServerResponse.ExecutionCallback callback, string message);
    protected Dictionary<string, factoryMethod> commandAbstractFactory = new Dictionary<string, factoryMethod>();

    public CoordinatesCalculator currentCalculator {
        get { return calculator; }
    }

    void Start()
    {
        Destroy(this);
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
	}

    public void LookForConnections()
    {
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
            Destroy(this);
        }
    }

    public void TellServer(string message)
    {
    }

    public void ParseDriverCommand(string cmd)
    {
    }
}
