/*
 * Flips an optional Behaviour and an optional Renderer relative to the enabled states captured in
 * Start. DoAction sets each to the opposite of its original state and UndoAction restores it.
 * Because the originals are fixed at Start, repeated Do calls give the same result rather than
 * toggling again.
 */
using UnityEngine;
using Triggers;

[DisallowMultipleComponent]
[RequireComponent(typeof(SpriteRenderer))]
[AddComponentMenu("Triggers and actions/Actions/Toggle component action")]
public class SetActiveAction : AbstractAction {

	[SerializeField]
	private Behaviour _toEnable;
	[SerializeField]
	private Renderer _rendererToEnable;
	
	private bool _originalBoolState;
	private bool _originalRendererBoolState;
	
	// Use this for initialization
	void Start () {
		if(_toEnable != null)
			_originalBoolState = _toEnable.enabled;
		if(_rendererToEnable != null)
			_originalRendererBoolState = _rendererToEnable.enabled;
	}
	
	public override bool DoAction(bool quick = false) {
		if(_toEnable != null)
			_toEnable.enabled = !_originalBoolState;
		if(_rendererToEnable != null)
			_rendererToEnable.enabled = !_originalRendererBoolState;
		return true;
	}

	public override bool UndoAction() {
		if(_toEnable != null)
			_toEnable.enabled = _originalBoolState;
		if(_rendererToEnable != null)
			_rendererToEnable.enabled = _originalRendererBoolState;
		return true;
	}
}
