/*
 * Acts as the game's central UI hub: it holds inspector references to HUD panels and dialogs,
 * exposes them through read-only properties, and runs a three-state UI machine (Default, CPUTurn,
 * PopupDialog). The state is recomputed every frame in Update and also on the human player's turn
 * start and end events. Popup dialogs go through a queue whose head is the one open dialog, and
 * the HUD canvas group fades according to that dialog's setting. The manager also caches one
 * combined preview mesh per prefab and redraws the queued previews each frame. Static raycasts
 * test whether a screen point lands on a Selectable. Awake must run before Initialize, because
 * Awake activates every dialog and Initialize deactivates them again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Retro;
using System.Collections.Generic;
using System;

public class UIManager : SingletonBehaviour<UIManager>, IInitializable {
	[Serializable]
	public class MeshPreview {
		public Mesh mesh;
		public Vector3 position;

		public MeshPreview (Mesh mesh, Vector3 position) {
			this.position = position;
			this.mesh = mesh;
		}
	}

	/// <summary>
	/// Base for dialogs shown through the manager's queue. AddToQueue, RemoveFromQueue and
	/// IsInQueue forward to the singleton's _instance, so the UIManager must already exist when
	/// they are called.
	/// </summary>
	public abstract class PopupDialog : MonoBehaviour {
		/// <summary>
		/// When false, ShowNextDialog fades the HUD to alpha 0 while this dialog is the open one.
		/// </summary>
		[SerializeField] protected bool _showHUDWhileOpen = true;
		/// <summary>
		/// The base class never writes this. ShowNextDialog reads it through IsShowing so it skips
		/// OnShowDialog on a dialog already showing and OnHideDialog on one already hidden.
		/// </summary>
		protected bool _isShowing;

		public bool IsShowing {
			get { return _isShowing; }
		}

		public bool IsInQueue {
			get {
				return _instance.IsInQueue(this);
			}
		}

		public bool ShowHUDWhileOpen {
			get { return _showHUDWhileOpen; }
		}

		public void AddToQueue () {
			_instance.AddToQueue(this);
		}

		public void RemoveFromQueue () {
			_instance.RemoveFromQueue(this);
		}

		/// <summary>
		/// Called only on the currently open dialog, by UIManager.OnGuardClicked.
		/// </summary>
		public abstract void OnGuardClicked ();
		public abstract void OnShowDialog ();
		public abstract void OnHideDialog ();
	}

	[SerializeField] Canvas _canvas;
	[SerializeField] bool _mouseOverUI;
	[SerializeField] UIState _currentState;
	[SerializeField] CellMarker _cellMarker;
	[SerializeField] PathDrawer _pathDrawer;
	[SerializeField] StatusIconDisplay _statusIconDisplay;
	[SerializeField] PopupGuardButton _popupGuardButton;
	[SerializeField] NewspaperDialog _newspaperDialog;
	[SerializeField] ObjectPickerDialog _objectPickerDialog;
	[SerializeField] BaseDialog _baseDialog;
	[SerializeField] UpgradeFOBDialog _upgradeFOBDialog;
	[SerializeField] TooltipDisplay _tooltipDisplay;
	[SerializeField] IntelMap _intelMap;
	[SerializeField] PauseMenu _pauseMenu;
	[SerializeField] InstructionDisplay _instructionDisplay;
	[SerializeField] SelectedObjectDisplay _selectedObjectDisplay;
	[SerializeField] FeedbackIconDisplay _feedbackIconDisplay;
	[SerializeField] ResourceDisplay _resourceDisplay;
	[SerializeField] EventLogDisplay _eventLog;
	[SerializeField] EnemyTurnDisplay _enemyTurnDisplay;
	[SerializeField] ElectionDialog _electionDialog;
	[SerializeField] ElectionNewspaperDialog _electionNewspaperDialog;
	[SerializeField] CombatChanceDisplay _combatChanceDisplay;
	[SerializeField] RenameUnitPanel _renameUnitDialog;
	[SerializeField] DebriefDialog _debriefDialog;
	[SerializeField] IconManager _iconManager;
	[SerializeField] CanvasGroup _hudCanvasGroup;
	/// <summary>
	/// These are shown or hidden together as a group on state changes.
	/// </summary>
	[SerializeField] RectTransform[] _playerControls;
	[SerializeField] AttackPrompt _attackPrompt;
	[SerializeField] RectTransform _worldSpaceUI;
	[SerializeField] RectTransform _topBar;
	[SerializeField] RectTransform _topRightBar;
	[SerializeField] Material _previewMaterial;

	EndTurnButton _endTurnButton;
	/// <summary>
	/// Static, filled lazily by RaycastUI on first use and shared by both overloads.
	/// </summary>
	static EventSystem _system;

	PopupDialog[] _popupDialogs;
	/// <summary>
	/// The head of _popupQueue as of the last ShowNextDialog call, or null when the queue is empty.
	/// </summary>
	PopupDialog _openDialog;

	/// <summary>
	/// GetPreviewMesh adds one entry per prefab; this class never removes entries.
	/// </summary>
	Dictionary<GameObject, Mesh> _prefabMeshes = new Dictionary<GameObject, Mesh> ();
	/// <summary>
	/// Every ShowPreviewMesh call appends an entry, so adding each frame without ClearPreviewMesh
	/// keeps multiplying the draws.
	/// </summary>
	List<MeshPreview> _previews = new List<MeshPreview> ();
	/// <summary>
	/// Holds no duplicates, because AddToQueue checks first. Index 0 is the dialog that gets
	/// opened.
	/// </summary>
	List<PopupDialog> _popupQueue = new List<PopupDialog> ();

	public Canvas Canvas {
		get { return _canvas; }
	}

	public bool IsMouseOverUI {
		get { return _mouseOverUI; }
	}

	public UIState State {
		get { return _currentState; }
	}

	public CellMarker CellMarker {
		get { return _cellMarker; }
	}

	public PathDrawer PathDrawer {
		get { return _pathDrawer; }
	}

	public StatusIconDisplay StatusIconDisplay {
		get { return _statusIconDisplay; }
	}

	public PopupGuardButton PopupGuardButton {
		get { return _popupGuardButton; }
	}

	public NewspaperDialog NewspaperDialog {
		get { return _newspaperDialog; }
	}

	public ObjectPickerDialog ObjectPickerDialog {
		get { return _objectPickerDialog; }
	}

	public BaseDialog BaseDialog {
		get { return _baseDialog; }
	}

	public UpgradeFOBDialog UpgradeFOBDialog {
		get { return _upgradeFOBDialog; }
	}

	public TooltipDisplay TooltipDisplay {
		get { return _tooltipDisplay; }
	}

	public IntelMap IntelMap {
		get { return _intelMap; }
	}

	public PauseMenu PauseMenu {
		get { return _pauseMenu; }
	}

	public InstructionDisplay InstructionDisplay {
		get { return _instructionDisplay; }
	}

	public SelectedObjectDisplay SelectedObjectDisplay {
		get { return _selectedObjectDisplay;}
	}

	public FeedbackIconDisplay FeedbackIconDisplay {
		get { return _feedbackIconDisplay; }
	}

	public ResourceDisplay ResourceDisplay {
		get { return _resourceDisplay; }
	}

	public EventLogDisplay EventLog {
		get { return _eventLog; }
	}

	public EnemyTurnDisplay EnemyTurnDisplay {
		get { return _enemyTurnDisplay; }
	}

	public ElectionDialog ElectionDialog {
		get { return _electionDialog; }
	}

	public ElectionNewspaperDialog ElectionNewspaperDialog {
		get { return _electionNewspaperDialog; }
	}

	public CombatChanceDisplay CombatChanceDisplay {
		get { return _combatChanceDisplay; }
	}

	public RenameUnitPanel RenameUnitDialog {
		get { return _renameUnitDialog; }
	}

	public DebriefDialog DebriefDialog {
		get { return _debriefDialog; }
	}

	public IconManager IconManager {
		get { return _iconManager; }
	}

	public AttackPrompt AttackPrompt {
		get { return _attackPrompt; }
	}

	public Material PreviewMaterial {
		get { return _previewMaterial; }
	}

	/// <summary>
	/// Also true while dialogs are waiting, not only while one is open.
	/// </summary>
	public bool IsShowingDialog {
		get { return _openDialog != null || _popupQueue.Count > 0; }
	}

	/// <summary>
	/// Registers for a later Initialize call at the UIManager slot. It activates every popup
	/// dialog, including ones disabled in the scene, so Unity runs their own Awake before
	/// Initialize turns them off again.
	/// </summary>
	public override void Awake () {
		base.Awake ();

		Initializer.Register (this, InitializerOrder.UIManager);

		_popupDialogs = GetComponentsInChildren<PopupDialog> (true);
		foreach (var dialog in _popupDialogs) {
			dialog.gameObject.SetActive (true);
		}

		// The guard button appears only once the first dialog is queued.
		PopupGuardButton.Hide ();
	}

	/// <summary>
	/// Deactivates every popup dialog and applies the entry effects of the serialized starting
	/// state. It then hooks UpdateState to turn events, so the state switches the moment a turn
	/// changes rather than on the next frame.
	/// </summary>
	public void Initialize () {
		foreach (var dialog in _popupDialogs) {
			dialog.gameObject.SetActive (false);
		}

		_selectedObjectDisplay.gameObject.SetActive (false);

		// This is called directly because ChangeState acts only on a change, so the inspector's
		// starting state would otherwise never get its entry effects.
		OnStateEnter (_currentState);

		_debriefDialog.Hide();

		PlayerManager.Instance.HumanPlayer.onTurnStart.AddListener (UpdateState);
		PlayerManager.Instance.HumanPlayer.onTurnEnd.AddListener (UpdateState);
	}

	/// <summary>
	/// Does nothing when no dialog is open.
	/// </summary>
	public void OnGuardClicked () {
		if (_openDialog != null) {
			_openDialog.OnGuardClicked();
		}
	}

	void Update () {
		// Sampled once per frame and read through IsMouseOverUI.
		_mouseOverUI = EventSystem.current.IsPointerOverGameObject ();

		UpdateState ();

		// Escape dequeues the open dialog, which opens the next one in line if any is waiting.
		if (Input.GetKeyDown (KeyCode.Escape) && _openDialog != null) {
			_openDialog.RemoveFromQueue();
		}

		// Graphics.DrawMesh draws for a single frame only, so every preview is resubmitted each
		// Update on layer 0 with PreviewMaterial.
		if (_previews.Count > 0) {
			for (int i = 0; i < _previews.Count; i++) {
				Graphics.DrawMesh (_previews[i].mesh, _previews[i].position, Quaternion.identity, PreviewMaterial, 0);
			}
		}
	}
	void UpdateState () {
		var state = CalculateState ();
		ChangeState (state);
	}

	/// <summary>
	/// Duplicates are ignored. Only the transition from empty to one entry opens a dialog and shows
	/// the guard button; later dialogs wait. Example: queuing A then B shows A, and removing A then
	/// shows B.
	/// </summary>
	protected void AddToQueue (PopupDialog dialog) {
		if (!_popupQueue.Contains (dialog)) {
			_popupQueue.Add (dialog);

			if (_popupQueue.Count == 1) {
				ShowNextDialog ();
				PopupGuardButton.Show ();
			}
		}
	}

	protected bool IsInQueue (PopupDialog dialog) {
		return _popupQueue.Contains(dialog);
	}

	/// <summary>
	/// Removing a waiting dialog just drops it. Removing the open one advances to the new head. The
	/// guard button hides once nothing is open. A dialog not in the queue is ignored.
	/// </summary>
	protected void RemoveFromQueue (PopupDialog dialog) {
		if (_popupQueue.Contains (dialog)) {
			_popupQueue.Remove (dialog);

			if (_openDialog == dialog) {
				ShowNextDialog ();
			}

			if (_openDialog == null) {
				PopupGuardButton.Hide ();
			}
		}
	}

	/// <summary>
	/// Hides the current dialog, then opens the queue head and fades the HUD to that dialog's
	/// preference. With an empty queue it leaves no dialog open and makes the HUD fully visible.
	/// </summary>
	void ShowNextDialog () {
		if (_openDialog != null && _openDialog.IsShowing) {
			_openDialog.OnHideDialog ();
		}

		_openDialog = _popupQueue.Count > 0 ? _popupQueue[0] : null;

		if (_openDialog != null) {
			if (!_openDialog.IsShowing) {
				_openDialog.OnShowDialog ();
			}

			ShowHud (_openDialog.ShowHUDWhileOpen);
		} else {
			ShowHud (true);
		}
	}

	/// <summary>
	/// Fades from the alpha at call time, so an interrupted fade resumes from where it was.
	/// Example: alpha 0.4 with show true tweens from 0.4 to 1 over 0.1.
	/// </summary>
	void ShowHud (bool show) {
		float start = _hudCanvasGroup.alpha;
		float end = show ? 1 : 0;
		RetroTween.Single (this, "hud").Tween (t => {
			_hudCanvasGroup.alpha = RetroMath.Lerp(start, end, t);
		}, 0.1f)
		.UseUnscaledDeltaTime ()
		.Then()
		.Execute();
	}

	/// <summary>
	/// Priority order: no current player gives Default; a non-human turn gives CPUTurn even if a
	/// dialog is open; an open dialog gives PopupDialog; anything else gives Default.
	/// </summary>
	UIState CalculateState () {
		if (!PlayerManager.HasInstance ||
		    PlayerManager.Instance.CurrentPlayer == null) {
			return UIState.Default;
		}

		if (!PlayerManager.Instance.CurrentPlayer.IsHuman) {
			return UIState.CPUTurn;
		}
		if (_openDialog != null) {
			return UIState.PopupDialog;
		}

		return UIState.Default;
	}

	/// <summary>
	/// Hides the tooltip, exits the old state, then enters the new one. Because of the equality
	/// check, entry and exit effects run once per transition, not every frame.
	/// </summary>
	void ChangeState (UIState state) {
		if (state != _currentState) {
			_tooltipDisplay.HideTooltip ();

			OnStateExit (_currentState);
			_currentState = state;
			OnStateEnter (_currentState);
		}
	}

	/// <summary>
	/// Going from PopupDialog to CPUTurn first runs PopupDialog's exit, which shows the controls,
	/// then CPUTurn's entry, which hides them again.
	/// </summary>
	void OnStateEnter (UIState state) {
		switch (state) {
			case UIState.PopupDialog:
				GameCamera.Instance.DisableMovement();
				HidePlayerControls();

				_worldSpaceUI.gameObject.SetActive (false);

				// The top bar is hidden only while the IntelMap is the open dialog, but leaving
				// PopupDialog reactivates it in every case.
				if (_openDialog == IntelMap) {
					_topBar.gameObject.SetActive (false);
				}

				_topRightBar.gameObject.SetActive (false);

				break;
			case UIState.CPUTurn:
				HidePlayerControls();
				break;
			default:
				break;
		}
	}

	void OnStateExit (UIState state) {
		switch (state) {
			case UIState.PopupDialog:
				GameCamera.Instance.EnableMovement();
				ShowPlayerControls();

				_worldSpaceUI.gameObject.SetActive (true);
				_topBar.gameObject.SetActive (true);
				_topRightBar.gameObject.SetActive (true);

				break;
			// Leaving CPUTurn also activates _topRightBar, which entering CPUTurn does not
			// deactivate.
			case UIState.CPUTurn:
				ShowPlayerControls();
				_topRightBar.gameObject.SetActive (true);
				break;
			default:
				break;
		}
	}

	public void ShowPlayerControls(){
		foreach (var pc in _playerControls) {
			pc.gameObject.SetActive(true);
		}
	}

	public void HidePlayerControls(){
		foreach (var pc in _playerControls) {
			pc.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// This reads _currentState, so it can lag a newly queued dialog until the next UpdateState. It
	/// is also false during a CPU turn even with a dialog open.
	/// </summary>
	public bool IsAnyPanelOpen () {
		if (_currentState == UIState.PopupDialog) {
			return true;
		}


		return false;
	}

	/// <summary>
	/// At edit time this fills only null references, searching children including inactive ones,
	/// and leaves assigned ones alone. Fields such as _popupGuardButton, _hudCanvasGroup,
	/// _playerControls and the bars are not filled here and must be set in the inspector.
	/// </summary>
	void OnValidate () {
		if (_canvas == null) {
			_canvas = GetComponentInChildren<Canvas> ();
		}

		if (_objectPickerDialog == null) {
			_objectPickerDialog = GetComponentInChildren<ObjectPickerDialog> (true);
		}

		if (_baseDialog == null) {
			_baseDialog = GetComponentInChildren<BaseDialog> (true);
		}

		if (_pathDrawer == null) {
			_pathDrawer = GetComponentInChildren<PathDrawer> (true);
		}

		if (_cellMarker == null) {
			_cellMarker = GetComponentInChildren<CellMarker>(true);
		}

		if (_statusIconDisplay == null) {
			_statusIconDisplay = GetComponentInChildren<StatusIconDisplay>(true);
		}

		if (_newspaperDialog == null) {
			_newspaperDialog = GetComponentInChildren<NewspaperDialog>(true);
		}

		if (_upgradeFOBDialog == null) {
			_upgradeFOBDialog = GetComponentInChildren<UpgradeFOBDialog>(true);
		}

		if (_intelMap == null) {
			_intelMap = GetComponentInChildren<IntelMap>(true);
		}

		if (_tooltipDisplay == null) {
			_tooltipDisplay = GetComponentInChildren<TooltipDisplay>(true);
		}

		if (_pauseMenu == null) {
			_pauseMenu = GetComponentInChildren<PauseMenu>(true);
		}

		if (_instructionDisplay == null) {
			_instructionDisplay = GetComponentInChildren<InstructionDisplay>(true);
		}

		if (_selectedObjectDisplay == null) {
			_selectedObjectDisplay = GetComponentInChildren<SelectedObjectDisplay>(true);
		}

		if (_feedbackIconDisplay == null) {
			_feedbackIconDisplay = GetComponentInChildren<FeedbackIconDisplay>(true);
		}

		if (_resourceDisplay == null) {
			_resourceDisplay = GetComponentInChildren<ResourceDisplay>(true);
		}

		if (_eventLog == null) {
			_eventLog = GetComponentInChildren<EventLogDisplay>(true);
		}

		if (_enemyTurnDisplay == null) {
			_enemyTurnDisplay = GetComponentInChildren<EnemyTurnDisplay>(true);
		}

		if (_electionDialog == null) {
			_electionDialog = GetComponentInChildren<ElectionDialog>(true);
		}

		if (_electionNewspaperDialog == null) {
			_electionNewspaperDialog = GetComponentInChildren<ElectionNewspaperDialog>(true);
		}

		if (_combatChanceDisplay == null) {
			_combatChanceDisplay = GetComponentInChildren<CombatChanceDisplay>(true);
		}

		if (_renameUnitDialog == null) {
			_renameUnitDialog = GetComponentInChildren<RenameUnitPanel>(true);
		}

		if (_debriefDialog == null) {
			_debriefDialog = GetComponentInChildren<DebriefDialog>(true);
		}

		if (_iconManager == null) {
			_iconManager = GetComponentInChildren<IconManager>(true);
		}
	}

	/// <summary>
	/// Builds the mesh once per prefab and caches it. Every MeshFilter mesh and every baked skinned
	/// mesh is brought into the prefab root's local space via root worldToLocal times child
	/// localToWorld, then merged. Callers share the returned mesh.
	/// </summary>
	public Mesh GetPreviewMesh (GameObject prefab) {
		Mesh previewMesh = null;
		if (!_prefabMeshes.TryGetValue (prefab, out previewMesh)) {
			var meshFilters = new List<MeshFilter> ();
			var skinnedMeshRenderers = new List<SkinnedMeshRenderer> ();

			prefab.GetComponentsInChildren (true, meshFilters);
			prefab.GetComponentsInChildren (true, skinnedMeshRenderers);

			var combineInstances = new List<CombineInstance> ();

			CombineInstance instance;
			Matrix4x4 root = prefab.transform.worldToLocalMatrix;
			for (int i = 0; i < meshFilters.Count; i++) {
				// MeshFilters that have no mesh assigned are skipped.
				if (meshFilters[i].sharedMesh == null) {
					continue;
				}

				instance = new CombineInstance ();
				instance.mesh = meshFilters[i].sharedMesh;
				instance.transform = root * meshFilters[i].transform.localToWorldMatrix;
				combineInstances.Add (instance);
			}

			Mesh smrMesh;
			var combinedMeshes = new List<Mesh>();
			for (int i = 0; i < skinnedMeshRenderers.Count; i++) {
				smrMesh = new Mesh ();
				// Skinned renderers are baked into temporary meshes that hold their current pose.
				skinnedMeshRenderers[i].BakeMesh (smrMesh);

				if (smrMesh == null) {
					continue;
				}

				instance = new CombineInstance ();
				instance.mesh = smrMesh;
				instance.transform = root * skinnedMeshRenderers[i].transform.localToWorldMatrix;
				combinedMeshes.Add (smrMesh);
				combineInstances.Add (instance);
			}

			previewMesh = new Mesh ();
			previewMesh.name = prefab.name;
			// Merging submeshes gives a single submesh, which DrawMesh renders with the one
			// PreviewMaterial. Applying the matrices bakes each child's offset into the vertices.
			previewMesh.CombineMeshes (combineInstances.ToArray (), true, true);

			// CombineMeshes copies the vertex data into previewMesh, so the temporary baked meshes
			// are destroyed afterwards.
			combinedMeshes.ForEach (b => {
				Destroy (b);
			});

			_prefabMeshes.Add (prefab, previewMesh);
		}

		return previewMesh;
	}

	/// <summary>
	/// The same mesh may be queued at several positions. Each entry stays until ClearPreviewMesh.
	/// </summary>
	public void ShowPreviewMesh (Mesh mesh, Vector3 position) {
		_previews.Add (new MeshPreview (mesh, position));
	}

	public void ClearPreviewMesh () {
		_previews.Clear ();
	}

	/// <summary>
	/// True when any UI raycast hit at the point has a Selectable on the hit object itself.
	/// </summary>
	public static bool RaycastUI (Vector3 screenPosition) {
		if (_system == null) {
			_system = FindObjectOfType<EventSystem>();
		}

		var pointerData = new PointerEventData (_system);
		pointerData.position = screenPosition;

		var results = new List<RaycastResult> ();
		_system.RaycastAll (pointerData, results);

		return results.FindCount (res => res.gameObject.GetComponent<Selectable>() != null) > 0;
	}

	/// <summary>
	/// This overload skips hits on the ignore object itself but not on its children, and accepts a
	/// Selectable on the hit object or any parent.
	/// </summary>
	public static bool RaycastUI (Vector3 screenPosition, GameObject ignore) {
		if (_system == null) {
			_system = FindObjectOfType<EventSystem>();
		}

		var pointerData = new PointerEventData (_system);
		pointerData.position = screenPosition;

		var results = new List<RaycastResult> ();
		_system.RaycastAll (pointerData, results);

		return results.FindCount (res => res.gameObject != ignore && res.gameObject.GetComponentInParent<Selectable>() != null) > 0;
	}
}
