/*
 * Base for components that take signals over wires: Inputs holds the wires connected to this
 * processor, HasSignal reports whether any of them carries a signal, and the ReceiveMessage
 * overloads are empty hooks for subclasses. Sources attach and detach their wires here through
 * ConnectWire and RemoveWire. FindInputProcessor picks the input point on a placed object.
 */
using System.Collections.Generic;
using UnityEngine;

public class SignalProcessor : MonoBehaviour
{
	public string ConnectionLabel = "Connection";
	
	public enum ConnectionType
	{
		Output,
		Input,
		InputOutput
	}

	public ConnectionType connectionType = ConnectionType.Input;
	
	public List<Wire> Inputs = new List<Wire>();

	/// <summary>
	/// Null entries are skipped; an empty list gives false.
	/// </summary>
	public virtual bool HasSignal()
	{
		foreach (var i in Inputs)
		{
			if (i != null)
			{
				if (i.HasSignal())
				{
					return true;
				}
			}
		}

		return false;
	}

	public bool HasInputs
	{
		get
		{
			if (Inputs != null && Inputs.Count > 0)
			{
				bool hasLiveInput = false;
			
				foreach (var i in Inputs)
				{
					if (i != null)
					{
						hasLiveInput = true;
						break;
					}
				}

				if (hasLiveInput)
				{
					return true;
				}
			}

			return false;
		}
	}
	

	/// <summary>
	/// Adding a wire that is already in the list does nothing.
	/// </summary>
	public void ConnectWire(Wire toConnect)
	{
		bool alreadyHasWire = false;
		foreach (var w in Inputs)
		{
			if (w == toConnect)
			{
				alreadyHasWire = true;
				break;
			}
		}

		if (!alreadyHasWire)
		{
			Inputs.Add(toConnect);
		}
	}

	public void RemoveWire(Wire toRemove)
	{
		foreach (var i in Inputs)
		{
			if (i == toRemove)
			{
				Inputs.Remove(i);
				// Leaving the loop right after Remove avoids enumerating a list that was just
				// changed.
				break;
			}
		}
	}

	/// <summary>
	/// Searches obj and its children in hierarchy order and returns the first processor accepting
	/// input other than ignoreThisSource, or null if none qualifies.
	/// </summary>
	public static SignalProcessor FindInputProcessor(PlaceableObject obj, SignalSource ignoreThisSource = null)
	{
		SignalProcessor retVal = null;
		var procs = obj.GetComponentsInChildren<SignalProcessor>();
		foreach (var p in procs)
		{
			if (p.connectionType == ConnectionType.Input || p.connectionType == ConnectionType.InputOutput)
			{
				if (p != ignoreThisSource)
				{
					retVal = p;
					break;
				}
			}
		}

		return retVal;
	}

	public virtual void ReceiveMessage(string msgStr)
	{
		// nop
	}
	
	public virtual void ReceiveMessage(int msgInt)
	{
		// nop
	}

}
