/*
 * Switches child transforms on and off so a storage-carrying object shows what it holds. Each
 * refresh hides every socket. It then shows injured sockets for a damaged infantry or
 * special-forces unit, sockets matching stored unit types and armies, or, when no units are
 * stored, the socket for the stored goods type. If nothing was shown, the default sockets appear.
 * Every storage, goods and cell-registration callback funnels into UpdateStorage, and Initialize
 * runs it once at PostInitialize order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UnitStorage))]
public class StorageSocketActivator : CellObjectBehaviour, IUnitStorageListener, IUnitStoredListener, IGoodsTransportListener, IInitializable
{
	[Serializable]
	public class GoodsSocket
	{
		/// <summary>
		/// When set, it is applied as _MainTex to each socket renderer whenever the socket is
		/// shown.
		/// </summary>
		[SerializeField]
		public Texture2D texture;

		[SerializeField]
		private List<TransformSocket> _sockets = new List<TransformSocket>();

		/// <summary>
		/// Built lazily on the first textured show from the sockets whose transform exists, and not
		/// rebuilt afterward.
		/// </summary>
		private List<Renderer> _renderers;

		private int _mainTexHash;

		public void Show(bool show)
		{
			_sockets.ForEach(delegate(TransformSocket s)
			{
				ShowTransform(s.GetTransform(), show);
			});
		}

		private void ShowTransform(Transform transform, bool show)
		{
			if (transform != null)
			{
				transform.gameObject.SetActive(show);
			}
			if (show && texture != null)
			{
				if (_renderers == null)
				{
					_renderers = _sockets.FindAll((TransformSocket s) => s.GetTransform() != null).ConvertAll((TransformSocket s) => s.GetTransform().GetComponent<Renderer>());
					_mainTexHash = Shader.PropertyToID("_MainTex");
				}
				foreach (Renderer renderer in _renderers)
				{
					// A property block overrides _MainTex per renderer without touching the shared
					// material; the existing block is read first so other overrides are kept.
					MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
					renderer.GetPropertyBlock(materialPropertyBlock);
					materialPropertyBlock.SetTexture(_mainTexHash, texture);
					renderer.SetPropertyBlock(materialPropertyBlock);
				}
			}
		}
	}

	/// <summary>
	/// Matched on type alone; TypeArmySocket below also requires the army to match.
	/// </summary>
	public abstract class TypeSocket<T> : GoodsSocket
	{
		[SerializeField]
		private T _type;

		public T Type => _type;
	}

	public abstract class TypeArmySocket<T> : GoodsSocket
	{
		[SerializeField]
		private T _type;

		[SerializeField]
		private ArmyType _army;

		public T Type => _type;

		public ArmyType Army => _army;
	}

	[Serializable]
	public class UnitSocket : TypeSocket<UnitType>
	{
	}

	[Serializable]
	public class ArmySocket : TypeArmySocket<UnitType>
	{
	}

	[SerializeField]
	private List<TransformSocket> _defaultSockets = new List<TransformSocket>();

	[SerializeField]
	[EnumIndexed(typeof(GoodsType))]
	private List<GoodsSocket> _goodsSockets = new List<GoodsSocket>();

	[SerializeField]
	private List<UnitSocket> _unitsSockets;

	[SerializeField]
	private TransformSocket _injuredSocket;

	[SerializeField]
	private List<UnitSocket> _injuredSockets;

	[SerializeField]
	private List<ArmySocket> _infantryArmySockets = new List<ArmySocket>();

	private Material _material;

	private UnitStorage _storage;

	private void Awake()
	{
		_storage = GetComponent<UnitStorage>();
		// The first refresh is deferred to the PostInitialize stage via Initialize.
		Initializer.Register(this, InitializerOrder.PostInitialize);
	}

	private void HideAll()
	{
		ShowTransform(_injuredSocket.GetTransform(), show: false);
		_defaultSockets.ForEach(delegate(TransformSocket s)
		{
			ShowTransform(s.GetTransform(), show: false);
		});
		_goodsSockets.ForEach(delegate(GoodsSocket s)
		{
			s.Show(show: false);
		});
		_unitsSockets.ForEach(delegate(UnitSocket s)
		{
			s.Show(show: false);
		});
		_infantryArmySockets.ForEach(delegate(ArmySocket s)
		{
			s.Show(show: false);
		});
		_injuredSockets.ForEach(delegate(UnitSocket s)
		{
			s.Show(show: false);
		});
	}

	private void ShowTransform(Transform transform, bool show)
	{
		if (transform != null)
		{
			transform.gameObject.SetActive(show);
		}
	}

	public void Initialize()
	{
		UpdateStorage();
	}

	public override void PreCellRegistration(CellObject cellObject)
	{
		base.PreCellRegistration(cellObject);
		UpdateStorage();
	}

	public override void PostCellRegistration()
	{
		base.PostCellRegistration();
		UpdateStorage();
	}

	public void OnUnitStored(Unit unit)
	{
		UpdateStorage();
	}

	public void OnUnitUnstored(Unit unit, Cell newCell)
	{
		UpdateStorage();
	}

	public void OnStored(UnitStorage storage)
	{
		UpdateStorage();
	}

	public void OnUnstored(Cell newCell)
	{
		UpdateStorage();
	}

	public void UpdateStorage()
	{
		// Hiding first means every refresh starts blank, so sockets from earlier contents never
		// linger.
		HideAll();
		bool socketShown = false;
		if (_storage.HasStoredUnits)
		{
			for (int i = 0; i < _storage.StoredUnits.Count; i++)
			{
				// The first damaged infantry or special-forces unit shows the injured sockets and
				// ends the loop; sockets already shown for earlier units stay visible.
				if ((_storage.StoredUnits[i].UnitType == UnitType.Infantry || _storage.StoredUnits[i].UnitType == UnitType.SpecialForces) && _storage.StoredUnits[i].HasHealth && _storage.StoredUnits[i].Health.IsDamaged)
				{
					ShowTransform(_injuredSocket.GetTransform(), show: true);
					Show(_injuredSockets, _storage.StoredUnits[i].UnitType, show: true);
					socketShown = true;
					break;
				}
				// |= accumulates matches across all stored units, so several units' sockets can
				// show at once.
				socketShown |= Show(_unitsSockets, _storage.StoredUnits[i].UnitType, show: true);
				socketShown |= Show(_infantryArmySockets, _storage.StoredUnits[i].UnitType, _storage.StoredUnits[i].Army, show: true);
			}
		}
		else
		{
			GoodsTransport goodsTransport = GetComponent<GoodsTransport>();
			if (goodsTransport != null && goodsTransport.HasAnyStoredGoods)
			{
				// Goods are only considered when no units are stored; the enum cast must be a
				// valid list index.
				_goodsSockets[(int)goodsTransport.StoredGoodsType].Show(show: true);
				socketShown = true;
			}
		}
		if (!socketShown)
		{
			_defaultSockets.ForEach(delegate(TransformSocket s)
			{
				ShowTransform(s.GetTransform(), show: true);
			});
		}
	}

	/// <summary>
	/// Shows every socket whose Type compares equal to reference and returns whether any matched.
	/// </summary>
	private bool Show<T, W>(List<W> sockets, T reference, bool show) where T : struct, IComparable where W : TypeSocket<T>
	{
		bool result = false;
		for (int i = 0; i < sockets.Count; i++)
		{
			if (sockets[i].Type.CompareTo(reference) == 0)
			{
				result = true;
				sockets[i].Show(show);
			}
		}
		return result;
	}

	private bool Show<T, W>(List<W> sockets, T reference, ArmyType army, bool show) where T : struct, IComparable where W : TypeArmySocket<T>
	{
		bool result = false;
		for (int i = 0; i < sockets.Count; i++)
		{
			if (sockets[i].Army == army && sockets[i].Type.CompareTo(reference) == 0)
			{
				result = true;
				sockets[i].Show(show);
			}
		}
		return result;
	}

	/// <summary>
	/// Shows every socket in the list; it returns true whenever the list is non-empty.
	/// </summary>
	private bool Show(List<GoodsSocket> sockets, bool show)
	{
		bool result = false;
		for (int i = 0; i < sockets.Count; i++)
		{
			result = true;
			sockets[i].Show(show);
		}
		return result;
	}

	public void OnStoreGoods(GoodsType type)
	{
		UpdateStorage();
	}

	public void OnUnstoreGoods(GoodsType type)
	{
		UpdateStorage();
	}
}
