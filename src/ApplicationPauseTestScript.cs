/*
 * Declares an empty Behavior subclass that adds no members of its own.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

public class ApplicationPauseTestScript : Behavior
{
}
