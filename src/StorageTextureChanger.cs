/*
 * Changes the main texture on a single renderer's material to reflect what the storage holds. A
 * damaged infantry or special-forces unit takes the injured texture. Otherwise the first stored
 * unit with a matching UnitTexture sets the texture, and with no stored units the goods texture
 * for the stored type is used. The default texture covers every other case, including a chosen
 * texture that is null. All storage, goods and registration callbacks call UpdateStorage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UnitStorage))]
public class StorageTextureChanger : CellObjectBehaviour, IUnitStorageListener, IUnitStoredListener, IGoodsTransportListener, IInitializable
{
	[Serializable]
	public class TextureSet
	{
		[SerializeField]
		public Texture2D texture;

		public void Show(Material material)
		{
			material.mainTexture = texture;
		}
	}

	public abstract class TypeTexture<T> : TextureSet
	{
		[SerializeField]
		private T _type;

		public T Type => _type;
	}

	[Serializable]
	public class UnitTexture : TypeTexture<UnitType>
	{
	}

	[Serializable]
	public class GoodsTexture : TypeTexture<GoodsType>
	{
	}

	[SerializeField]
	private TransformSocket _rendererSocket;

	[SerializeField]
	[EnumIndexed(typeof(GoodsType))]
	private List<Texture2D> _goodsTextures = new List<Texture2D>();

	[SerializeField]
	private Texture2D _defaultTexture;

	[SerializeField]
	private List<UnitTexture> _unitsSockets;

	[SerializeField]
	private Texture2D _injuredTexture;

	private Material _material;

	private UnitStorage _storage;

	private Renderer _targetRenderer;

	private void Awake()
	{
		_storage = GetComponent<UnitStorage>();
		_targetRenderer = _rendererSocket.GetTransform().GetComponent<Renderer>();
		if (_targetRenderer != null)
		{
			// Renderer.material gives this renderer its own material instance, so texture swaps
			// don't affect other objects.
			_material = _targetRenderer.material;
		}
		else
		{
			// Without a renderer the component disables itself, and UpdateStorage returns early.
			base.enabled = false;
		}
		Initializer.Register(this, InitializerOrder.PostInitialize);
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
		if (_targetRenderer == null)
		{
			return;
		}
		bool textureChosen = false;
		if (_storage.HasStoredUnits)
		{
			for (int i = 0; i < _storage.StoredUnits.Count; i++)
			{
				// This check runs for every stored unit, so a damaged unit later in the list still
				// replaces a unit texture chosen earlier.
				if ((_storage.StoredUnits[i].UnitType == UnitType.Infantry || _storage.StoredUnits[i].UnitType == UnitType.SpecialForces) && _storage.StoredUnits[i].HasHealth && _storage.StoredUnits[i].Health.IsDamaged)
				{
					_material.mainTexture = _injuredTexture;
					textureChosen = true;
					break;
				}
				// Once a unit texture is chosen, later units no longer look for one.
				if (!textureChosen)
				{
					for (int j = 0; j < _unitsSockets.Count; j++)
					{
						if (_unitsSockets[j].Type == _storage.StoredUnits[i].UnitType)
						{
							_unitsSockets[j].Show(_material);
							textureChosen = true;
							break;
						}
					}
				}
			}
		}
		else
		{
			GoodsTransport goodsTransport = GetComponent<GoodsTransport>();
			if (goodsTransport != null && goodsTransport.HasAnyStoredGoods)
			{
				// The enum cast must be a valid index into _goodsTextures.
				_material.mainTexture = _goodsTextures[(int)goodsTransport.StoredGoodsType];
				textureChosen = true;
			}
		}
		// Also catches an empty texture slot that was chosen, for example a null goods entry.
		if (!textureChosen || _material.mainTexture == null)
		{
			_material.mainTexture = _defaultTexture;
		}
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
