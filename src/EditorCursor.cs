/*
 * Drives an editor cursor that per-frame input moves, rotates and zooms. It picks the nearest
 * manipulable PlaceableObject within GrabRadius as the pending object and promotes it to the
 * active selection. Motion is integrated into m_PosAccum and m_RotateAccum: the cursor follows the
 * raw values while edited objects receive snapped ones. Every selection change runs through
 * _setSelection, which fires drop and select events, swaps outline highlights, switches cursor
 * graphics and updates the ManagerEditor ribbon. StartSpecialSelection redirects SelectPending and
 * ProcessCancel to caller callbacks, and StartMultiEdit must precede the multi-object methods so
 * the accumulators match the cursor's transform.
 */
using System;
using Cinemachine;
using cakeslice;
using System.Collections.Generic;
using static cakeslice.Outline;

public class EditorCursor : IGameStateReactor {	
	[UnityEngine.HideInInspector] public ManagerEditor ManagerRef;
	
	private PlaceableObject m_ActiveObj = null;
	private PlaceableObject m_PendingObj = null;
	
	public UnityEngine.GameObject CoreCursorRef;
	public UnityEngine.GameObject RotationArmsRef;
	
	public float MoveSpeed = 2.0f;
	public float BaseMoveSpeedZoom = 5.0f; // distance set in editor, effects move speed
	public float RotateSpeed = 90.0f; // in degrees per second
	/// <summary>
	/// Unsnapped rotation in degrees, kept in [0, 360); snapping is applied only when the value is
	/// handed to objects.
	/// </summary>
	private float m_RotateAccum = 0.0f;
	private bool m_SnapRotation = true;
	private float m_RotationalSnap = 15.0f;
	/// <summary>
	/// Unsnapped cursor position; the cursor transform tracks this exactly, while objects get
	/// _adjustPosition of it.
	/// </summary>
	private UnityEngine.Vector3 m_PosAccum = UnityEngine.Vector3.zero;
	private bool m_SnapPosition = true;
	private float m_SnapIncrement = 0.25f;
	
	public CinemachineVirtualCamera EditorCamRef;
	public float GrabRadius = 2.0f;

	public float MinZoom = 3.0f;
	public float MaxZoom = 12.0f;
	public float ZoomSpeed = 4.0f; // distance per second it takes to go from min to max

	private bool m_SpecialSelectionActive = false;
	public enum SpecialSelectionTarget
	{
		Any,
		SignalProcessorInput,
	}
	private SpecialSelectionTarget m_SpecialSelectionTarget = SpecialSelectionTarget.Any;
	private bool m_SpecialSelectionRequireValidSelection = true;
	private bool m_SpecialSelectionAllowCancel = true;
	private Action m_SpecialSelectionOnCancel = null;
	private Action<PlaceableObject> m_SpecialSelectionOnSelect = null;

	void Awake() {		
	}
	
	void Update()
	{
	}
	
	public void ProcessMovement(UnityEngine.Vector2 moveInput)
	{
		if (m_ActiveObj == null || (m_ActiveObj != null && m_ActiveObj.CanBeMoved))
		{
			// Speed scales with camera distance: a follow offset z of -10 with BaseMoveSpeedZoom 5
			// gives zoomScale 2, so full input at MoveSpeed 2 travels 4 units per second.
			float zoomScale = UnityEngine.Mathf.Abs(EditorCamRef.GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset.z) 
				/ BaseMoveSpeedZoom;
			m_PosAccum += new UnityEngine.Vector3(moveInput.x, moveInput.y, 0) * MoveSpeed * zoomScale 
				* UnityEngine.Time.deltaTime;
			UnityEngine.Vector3 adjustedPos = _adjustPosition(m_PosAccum);

			transform.position = m_PosAccum;
			if (m_ActiveObj != null)
			{
				UnityEngine.Vector3 initPos = m_ActiveObj.transform.position;
				// ValidateMove may alter or reject the snapped target; OnMoved fires only when the
				// result differs from the current position, so sub-snap motion raises no event.
				UnityEngine.Vector3 newPos = m_ActiveObj.ValidateMove(m_ActiveObj.transform.position, adjustedPos);
				if (initPos != newPos)
				{
					m_ActiveObj.transform.position = newPos;
					m_ActiveObj.OnMoved(initPos, newPos);
				}
			}
		}
	}
	
	public void ProcessMovementMulti(UnityEngine.Vector2 moveInput, List<ManagerEditor.MultiSelectObject> objects)
	{
		float zoomScale = UnityEngine.Mathf.Abs(EditorCamRef.GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset.z) 
			/ BaseMoveSpeedZoom;
		// Snapped position before this frame's step; with each object's startPos offset it
		// rebuilds where that object last sat, so ValidateMove and OnMoved see consistent old and
		// new positions.
		UnityEngine.Vector3 prevPos = _adjustPosition(m_PosAccum);
		m_PosAccum += new UnityEngine.Vector3(moveInput.x, moveInput.y, 0) * MoveSpeed * zoomScale 
			* UnityEngine.Time.deltaTime;
		transform.position = m_PosAccum;
		
		foreach (var obj in objects)
		{
			UnityEngine.Vector3 initPos = obj.startPos + prevPos;
			// Snapping is applied to the sum of offset and cursor, so each object lands on the
			// grid on its own rather than keeping its exact offset.
			UnityEngine.Vector3 newPos = _adjustPosition(obj.startPos + m_PosAccum);
			newPos = obj.obj.ValidateMove(initPos, newPos);
			if (initPos != newPos)
			{
				obj.obj.transform.position = newPos;
				obj.obj.OnMoved(initPos, newPos);
			}
		}
	}
	
	public void ProcessRotation(float rotateAmount)
	{
		if (m_ActiveObj != null && m_ActiveObj.CanBeRotated)
		{
			// Repeat wraps the sum, e.g. 350 + 20 becomes 10, keeping the accumulator bounded.
			m_RotateAccum = UnityEngine.Mathf.Repeat(m_RotateAccum + rotateAmount * RotateSpeed * UnityEngine.Time.deltaTime, 360.0f);
			m_ActiveObj.transform.eulerAngles = new UnityEngine.Vector3(0.0f, 0.0f, _adjustRotation(m_RotateAccum));
			transform.eulerAngles = new UnityEngine.Vector3(0.0f, 0.0f, m_RotateAccum);
			m_ActiveObj.OnRotated();
		}
	}
	
	public void ProcessRotationMulti(float rotateAmount, List<ManagerEditor.MultiSelectObject> objects)
	{
		// Objects turn by the change in snapped angle, so with a 15 degree snap they orbit the
		// cursor only when the rounded value steps; a wrap such as 0 - 345 still gives an
		// equivalent 15 degree turn.
		float prevRotation = this._adjustRotation(m_RotateAccum);
		m_RotateAccum = UnityEngine.Mathf.Repeat(m_RotateAccum + rotateAmount * RotateSpeed * UnityEngine.Time.deltaTime, 360.0f);
		float rot = _adjustRotation(m_RotateAccum);
		transform.eulerAngles = new UnityEngine.Vector3(0.0f, 0.0f, m_RotateAccum);
		UnityEngine.Quaternion deltaRot = UnityEngine.Quaternion.AngleAxis(rot - prevRotation, UnityEngine.Vector3.forward);
		
		foreach(var obj in objects)
		{
			if (!UnityEngine.Mathf.Approximately(prevRotation, rot))
			{
				UnityEngine.Vector3 vectorFromCenter = obj.obj.transform.position - transform.position;
				vectorFromCenter = deltaRot * vectorFromCenter;
				obj.obj.transform.position = transform.position + vectorFromCenter;
				
				// The absolute angle comes from the stored start rotation plus the snapped cursor
				// angle, rather than adding deltas, so rounding does not build up.
				obj.obj.transform.localEulerAngles = new UnityEngine.Vector3(0.0f, 0.0f, obj.startRot + rot);
				obj.obj.OnRotated();
			}
		}
	}
	
	/// <summary>
	/// Syncs the accumulators to the current transform so the first multi-edit step does not jump
	/// from stale values.
	/// </summary>
	public void StartMultiEdit()
	{
		m_PosAccum = transform.position;
		m_RotateAccum = transform.eulerAngles.z;
	}
	
	public PlaceableObject PendingObject
	{
		get
		{
			return m_PendingObj;
		}
	}
	
	public PlaceableObject ActiveObject
	{
		get
		{
			return m_ActiveObj;
		}
	}
	
	public void Select(PlaceableObject prop)
	{
		_setSelection(prop);
	}
	
	public void SelectPending()
	{
		if (m_PendingObj != null)
		{
			// In special mode the pending object goes only to the callback; the active selection
			// and m_PendingObj stay unchanged.
			if (m_SpecialSelectionActive)
			{
				if (m_SpecialSelectionOnSelect != null)
				{
					m_SpecialSelectionOnSelect(m_PendingObj);
				}
				m_SpecialSelectionActive = false;
			}
			else
			{
				_setSelection(m_PendingObj);
				m_PendingObj = null;
			}
		}
	}
	
	public void DropSelection()
	{
		// _setSelection(null) already clears m_ActiveObj and fires OnDropped; the lines after it
		// also discard the pending candidate.
		_setSelection(null);
		m_ActiveObj = null;
		m_PendingObj = null;
	}
	
	public void ToggleSnapPosition()
	{
		m_SnapPosition = !m_SnapPosition;
	}
	
	public void ToggleSnapRotation()
	{
		m_SnapRotation = !m_SnapRotation;
	}
	
	public override void OnStateChange(GameState state)
	{
		// Leaving the editor hides both cursor graphics with mask 0; re-entering drops any
		// selection and shows the core cursor.
		if (state != GameState.Editor)
		{
			this.enabled = false;
			this._showGraphics(0);
		}
		else
		{
			this.enabled = true;
			this._setSelection(null);
		}
	}
	
	public void UpdatePendingObject()
	{
		// Candidates are searched only while nothing is active, so a held object keeps the pending
		// slot from changing.
		if (m_ActiveObj == null)
		{
			UnityEngine.Collider[] colliders = UnityEngine.Physics.OverlapSphere(transform.position, GrabRadius);
			m_PendingObj = null;
			float closestDist = UnityEngine.Mathf.Infinity;
			foreach (var col in colliders)
			{
				PlaceableObject po = col.GetComponent<PlaceableObject>();
				if (po == null)
				{
					// Falls back to the parent so colliders on child objects still resolve to
					// their PlaceableObject.
					po = col.GetComponentInParent<PlaceableObject>();
				}
				
				if (m_SpecialSelectionActive)
				{
					// With target Any every collider passes. SignalProcessorInput needs at least
					// one child SignalProcessor of type Input or InputOutput. When requireValid is
					// false, failing objects stay eligible.
					bool isValid = m_SpecialSelectionTarget == SpecialSelectionTarget.Any;
					if (po != null && m_SpecialSelectionTarget == SpecialSelectionTarget.SignalProcessorInput)
					{
						var processors = po.GetComponentsInChildren<SignalProcessor>();
						foreach (var proc in processors)
						{
							if (proc.connectionType == SignalProcessor.ConnectionType.Input 
								|| proc.connectionType == SignalProcessor.ConnectionType.InputOutput)
							{
								isValid = true;
								break;
							}
						}
					}
					if (!isValid && m_SpecialSelectionRequireValidSelection)
					{
						po = null;
					}
				}
				
				if (po != null && po.CanBeManipulatedInEditor)
				{
					// Distance is measured to the object's transform, not the collider, so the
					// nearest pivot wins.
					float dist = UnityEngine.Vector3.Distance(po.transform.position, transform.position);
					if (dist < closestDist)
					{
						closestDist = dist;
						m_PendingObj = po;
					}
				}
			}
			// Green means a candidate is in reach, yellow means none.
			CoreCursorRef.GetComponent<UnityEngine.Renderer>().material.color = m_PendingObj != null 
				? UnityEngine.Color.green : UnityEngine.Color.yellow;
		}
	}
	
	public void ProcessZoom(float zoomChange)
	{
		// Input below 0.05 in magnitude is a dead zone. Positive input heads toward MaxZoom and
		// negative toward MinZoom, stepping deltaTime * ZoomSpeed * |zoomChange|; MoveTowards
		// stops at the target without overshooting. The offset's x and y are reset to 0.
		if (UnityEngine.Mathf.Abs(zoomChange) >= 0.05f)
		{
			CinemachineTransposer transposer = EditorCamRef.GetCinemachineComponent<CinemachineTransposer>();
			transposer.m_FollowOffset = new UnityEngine.Vector3(0,0, 
				UnityEngine.Mathf.MoveTowards(
					transposer.m_FollowOffset.z, zoomChange > 0 ? MaxZoom : MinZoom, UnityEngine.Time.deltaTime 
						* ZoomSpeed * UnityEngine.Mathf.Abs(zoomChange)));
		}
	}
	
	public void ProcessCancel()
	{
		// When cancel is disallowed, special mode stays active until SelectPending succeeds.
		if (m_SpecialSelectionActive && m_SpecialSelectionAllowCancel)
		{
			if (m_SpecialSelectionOnCancel != null)
			{
				m_SpecialSelectionOnCancel();
			}
			m_SpecialSelectionActive = false;
		}
	}
	
	/// <summary>
	/// Values are bit flags, so _showGraphics(3) would show both parts and 0 hides both.
	/// </summary>
	private enum GraphicsCategory
	{
		CoreCursor = 1,
		RotationArms = 2
	}
	
	private void _showGraphics(int maskVal)
	{
		CoreCursorRef.SetActive((maskVal & (int)GraphicsCategory.CoreCursor) > 0);
		RotationArmsRef.SetActive((maskVal & (int)GraphicsCategory.RotationArms) > 0);
	}
	
	private void _setSelection(PlaceableObject obj, bool sendEvent = true)
	{
		// The old object receives OnDropped and loses its outline before the reference is
		// replaced.
		if (m_ActiveObj != null & sendEvent)
		{
			m_ActiveObj.OnDropped();
		}
		
		if (m_ActiveObj != null)
		{
			RemoveHighlight(m_ActiveObj);
		}
		
		m_ActiveObj = obj;
		if (m_ActiveObj == null)
		{
			_showGraphics((int)GraphicsCategory.CoreCursor);
			this.transform.rotation = UnityEngine.Quaternion.identity;
			ManagerRef.EditMenuRef.UpdateRibbon(true, false, "editor_tool_select", 
				false, true, "editor_tool_add", true);
		}
		else
		{
			_showGraphics((int)GraphicsCategory.RotationArms);
			// Accumulators are synced to the object so the next move or rotation starts from where
			// it stands instead of the cursor's old place.
			m_RotateAccum = m_ActiveObj.transform.eulerAngles.z;
			this.transform.eulerAngles = new UnityEngine.Vector3(0,0, m_RotateAccum);
			transform.position = m_ActiveObj.transform.position;
			m_PosAccum = transform.position;
			ManagerRef.EditMenuRef.UpdateRibbon(m_ActiveObj.CanBeMoved, m_ActiveObj.CanBeRotated, "editor_tool_drop", 
				m_ActiveObj.CanBeRemoved, true, "editor_tool_object_settings", false);
			
			AddHighlight(m_ActiveObj);
			
			if (sendEvent)
			{
				m_ActiveObj.OnSelected();
			}
		}
	}
	
	private float _adjustRotation(float raw)
	{
		if (!m_SnapRotation)
		{
			return raw;
		}
		// With a 15 degree snap, 22 gives 1.47, rounded to 1, so 15; 23 gives 1.53, rounded to 2,
		// so 30.
		return UnityEngine.Mathf.RoundToInt(raw / m_RotationalSnap) * m_RotationalSnap;
	}
	
	private UnityEngine.Vector3 _adjustPosition(UnityEngine.Vector3 raw)
	{
		if (!m_SnapPosition)
		{
			return raw;
		}
		
		// Each axis rounds on its own: with 0.25 increments, 0.38 / 0.25 = 1.52, rounded to 2,
		// gives 0.5. Mathf.RoundToInt rounds exact halves to even, so 0.125 maps to 0.
		for (int axisIndex = 0; axisIndex < 3; ++axisIndex)
		{
			int axisVal = UnityEngine.Mathf.RoundToInt(raw[axisIndex] / m_SnapIncrement);
			raw[axisIndex] = axisVal * m_SnapIncrement;
		}
		return raw;
	}
	
	public void StartSpecialSelection(SpecialSelectionTarget targetType, bool requireValid, bool allowCancel, Action onCancel, Action<PlaceableObject> onSelect)
	{
		// Only the configuration is stored; the pending object is refreshed by the next
		// UpdatePendingObject call under the new filter.
		m_SpecialSelectionActive = true;
		m_SpecialSelectionTarget = targetType;
		m_SpecialSelectionRequireValidSelection = requireValid;
		m_SpecialSelectionAllowCancel = allowCancel;
		m_SpecialSelectionOnCancel = onCancel;
		m_SpecialSelectionOnSelect = onSelect;
	}
	
	public bool SpecialSelectActive
	{
		get
		{
			return m_SpecialSelectionActive;
		}
	}
	
	public void AddHighlight(PlaceableObject obj)
	{
		// Each call adds a new Outline to every mesh and skinned mesh renderer, so calls should
		// pair with RemoveHighlight to avoid stacked outlines.
		var rends = obj.GetComponentsInChildren<UnityEngine.MeshRenderer>();
		foreach (var rend in rends)
		{
			rend.gameObject.AddComponent<Outline>();
		}
		var skinnedRends = obj.GetComponentsInChildren<UnityEngine.SkinnedMeshRenderer>();
		foreach (var rend in skinnedRends)
		{
			rend.gameObject.AddComponent<Outline>();
		}
	}
	
	public void RemoveHighlight(PlaceableObject obj)
	{
		var outlines = obj.GetComponentsInChildren<Outline>();
		foreach (var outline in outlines)
		{
			// Unity destroys components at the end of the frame, so the outlines remain until
			// then.
			UnityEngine.Object.Destroy(outline);
		}
	}
}
