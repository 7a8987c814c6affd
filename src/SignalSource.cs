/*
 * Sending end of a signal connection. Each connection pairs a destination processor with a wire
 * made from WirePrefab; adding one registers the wire in the destination's Inputs and sets its
 * VisualWire ends, and removing one unregisters it and destroys the wire object. MaxOutputs caps
 * the number of connections, and SendSignalMessage forwards a message to each destination.
 * Destroying the source removes all its connections, and as a SignalProcessor it can also receive
 * wires itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class SignalSource : SignalProcessor 
{
	private class ConnectionRef
	{
		public SignalProcessor destination;
		public Wire wire;
	}

	public Wire WirePrefab;
	public int MaxOutputs = 1;

	private List<ConnectionRef> m_Connections = new List<ConnectionRef>();

	public List<SignalProcessor> GetConnectedProcessors()
	{
		var list = new List<SignalProcessor>();
		foreach (var conn in m_Connections)
		{
			list.Add(conn.destination);
		}

		return list;
	}

	public int ConnectionCount => m_Connections.Count;

	private void OnDestroy()
	{
		Cleanup();
	}

	public void Cleanup()
	{
		// Always removes index 0, so each call shrinks the list by one until it is empty.
		while (ConnectionCount > 0)
		{
			RemoveConnection(0);
		}
	}

	/// <summary>
	/// Reroutes an existing connection while keeping its wire; an index past the end is ignored.
	/// </summary>
	public void SetConnection(int idx, SignalProcessor newDestination)
	{
		if (idx < m_Connections.Count)
		{
			var connRef = m_Connections[idx];
			if (connRef.destination != null)
			{
				connRef.destination.RemoveWire(connRef.wire);
			}

			connRef.destination = newDestination;
			connRef.destination.ConnectWire(connRef.wire);
		}
	}

	public void RemoveConnection(int idx)
	{
		if (idx < m_Connections.Count)
		{
			var connRef = m_Connections[idx];
			if (connRef.destination != null)
			{
				connRef.destination.RemoveWire(connRef.wire);
			}

			if (connRef.wire != null)
			{
				GameObject.Destroy(connRef.wire.gameObject);
			}

			m_Connections.RemoveAt(idx);
		}
	}
	
	public void AddConnection(SignalProcessor destination)
	{
		// With the default MaxOutputs of 1, a second AddConnection only logs this warning.
		if (m_Connections.Count >= MaxOutputs)
		{
			Debug.LogWarning("Trying to add a connection from " + gameObject.name + " to " + destination.name + " exceeds max output count!");
			return;
		}
		
		var connRef = new ConnectionRef();
		connRef.destination = destination;
		connRef.wire = GameObject.Instantiate(WirePrefab);
		connRef.wire.Source = this;
		
		// actually tell the destination about me
		connRef.destination.ConnectWire(connRef.wire);

		// instantiate and setup visual wire
		VisualWire vw = connRef.wire.GetComponent<VisualWire>();
		if (vw != null)
		{
			vw.SourceRef = transform;
			vw.DestRef = connRef.destination.transform;
			vw.SnapSagPos();
		}

		m_Connections.Add(connRef);
	}

	public void SendSignalMessage(string msgStr)
	{
		// Each destination receives the message once per connection, in the order the connections
		// were added.
		foreach (var conn in m_Connections)
		{
			conn.destination.ReceiveMessage(msgStr);
		}
	}

	public void SendSignalMessage(int msgInt)
	{
		foreach (var conn in m_Connections)
		{
			conn.destination.ReceiveMessage(msgInt);
		}
	}

}
