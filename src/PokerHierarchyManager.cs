/*
 * Builds on the base setup, calling it first so there is a chain to wrap and an entry to replace.
 * The base calculator chain is wrapped in four more calculators with ActiveInHierarchyFilter
 * outermost, and the REFRESH key is remapped to AutomationPokerRefreshCommand.
 */
using UnityEngine;

public class PokerHierarchyManager : HierarchyManager
{
    protected override void SetupCalculator()
    {
        base.SetupCalculator();
        ICoordenateCalculatorCommand chain = calculator.chain;
        chain = new PokerCardsValues(calculator, chain);
        chain = new PokerLoadingScreenBlocker(calculator, chain);
        chain = new PokerTableTime(calculator, chain);
        chain = new ActiveInHierarchyFilter(calculator, chain);

        calculator.chain = chain;
    }

    protected override void SetupAutomationServerCommands()
    {
        base.SetupAutomationServerCommands();
        commandAbstractFactory[AutomationRefreshCommand.Name] = AutomationPokerRefreshCommand.factory;
    }
}
