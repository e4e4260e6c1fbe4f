/*
 * Runs one tile of the store's sliding list. Refurbish clears the tile's widgets and spawns a
 * fresh download helper from a prefab, whose coroutine fills the tile for the given index.
 * DownLoad sets the installed, price and new badges from a StoreItem. The Buy dialog reads the
 * tile's logo and name textures through GetLogo and GetName, and horizontal swipes are passed to
 * the parent StoreGlidePanel on release.
 */
using UnityEngine;

public class StoreGlideItem : MonoBehaviour 
{
	public GameObject m_PrefabStoreMenuDownLoad;
	
	private int m_iIndex;
	
	private bool m_bInitSucess;
	
	private GameObject m_goStoreMenuDownLoad;
	
	public int Index
	{
		set
		{
			// The setters lock on this instance, while the getters read without a lock.
			lock(this)
			{
				m_iIndex = value;
			}
		}
		get
		{
			return m_iIndex;
		}
	}
	
	public bool InitSucess
	{
		set
		{
			lock(this)
			{
				m_bInitSucess = value;
			}
		}
		get
		{
			return m_bInitSucess;
		}
	}
	
	public void Init()
	{
		gameObject.SetActiveRecursively (false);
	}
	
	public void GetStoreFaild()
	{
		gameObject.SetActiveRecursively (false);
	}
	
	public void Refurbish( int iIndex, bool bWaitForShow )
	{
		gameObject.SetActiveRecursively (true);

		// Every child widget starts disabled, and the helper coroutine is left to fill them.
		Unitil.FindChildTransformComponent<UITexture>( gameObject, "Logo" ).enabled = false;

		Unitil.FindChildTransformComponent<UITexture>( gameObject, "Name" ).enabled = false;
		
		Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (Hard0)" ).enabled = false;

		Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (Hard1)" ).enabled = false;

		Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (Hard2)" ).enabled = false;
		
		Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (Install)" ).enabled = false;
		
		Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (LePoint)" ).enabled = false;

		Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (New)" ).enabled = false;
		
		Unitil.FindChildTransformComponent<UILabel>( gameObject, "Info" ).enabled = false;

		Unitil.FindChildTransformComponent<UILabel>( gameObject, "LePoint" ).enabled = false;
		
		// The previous helper is destroyed before a new one is added for the new index.
		if ( m_goStoreMenuDownLoad != null )
		{
			DestroyObject ( m_goStoreMenuDownLoad );
		}
		
		Index = iIndex;
		
		InitSucess = false;
		
		m_goStoreMenuDownLoad = NGUITools.AddChild (gameObject, m_PrefabStoreMenuDownLoad);
		
		if ( m_goStoreMenuDownLoad == null )
		{
			return;
		}
		
		// The helper's coroutine runs on this component and receives this tile, the index and
		// bWaitForShow.
		StartCoroutine ( m_goStoreMenuDownLoad.GetComponent<StoreGlideItemDownLoad>().Refurbish( this, iIndex, bWaitForShow ) );		
	}
	
	
	public void DownLoad( StoreItem si )
	{
		UISprite usInstall = Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (Install)" );
		
		UISprite usLePoint = Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (LePoint)" );
		
		UISprite usNew = Unitil.FindChildTransformComponent<UISprite>( gameObject, "Sprite (New)" );
		
		UILabel ulLePoint = Unitil.FindChildTransformComponent<UILabel>( gameObject, "LePoint" );
		
		if ( si.Install )
		{
			usInstall.enabled = true;
			
			usLePoint.enabled = false;
						
			ulLePoint.enabled = false;
		}
		else
		{
			usInstall.enabled = false;
		}
		
		// The price check runs after the install check, so an installed but unbought item of type
		// 1, 2 or 101–200 shows its price again. An unbought type 0 item keeps whatever state the
		// install branch left.
		if ( si.Buy )
		{
			usLePoint.enabled = false;
						
			ulLePoint.enabled = false;
		}
		else if ( ( si.PriceType == 1 ) || ( si.PriceType == 2 ) )
		{
			usLePoint.enabled = true;
						
			ulLePoint.enabled = true;
			
			ulLePoint.text = si.Price.ToString();
		}
		else if ( ( si.PriceType >= 101 ) && ( si.PriceType <= 200 ) )
		{
			usLePoint.enabled = true;
						
			ulLePoint.enabled = true;
			
			ulLePoint.text = si.Price.ToString();
		}
		
		usNew.enabled = si.FileNew;
	}
	
	public Texture2D GetLogo()
	{
		UITexture utLogo = Unitil.FindChildTransformComponent<UITexture>( gameObject, "Logo" );
		
		// The cast expects the material's main texture to be a Texture2D.
		return (Texture2D)utLogo.material.mainTexture;
	}
	
	public Texture2D GetName()
	{
		UITexture utName = Unitil.FindChildTransformComponent<UITexture>( gameObject, "Name" );
		
		return (Texture2D)utName.material.mainTexture;		
	}
	
	private void OnPress( bool isPressed )
	{
		StoreGlidePanel sgp = NGUITools.FindInParents< StoreGlidePanel > ( gameObject );
		
		if ( !isPressed )
		{
			// Acts only on release. A total drag of more than 150 in x sends MoveType.Left, one
			// below -150 sends MoveType.Right, and smaller drags send nothing.
			if ( UICamera.currentTouch.totalDelta.x > 150 )
			{
				sgp.gameObject.SendMessage("OnPressMsg", StoreGlidePanel.MoveType.Left, SendMessageOptions.DontRequireReceiver);
			}
			else if ( UICamera.currentTouch.totalDelta.x < -150 )
			{
				sgp.gameObject.SendMessage("OnPressMsg", StoreGlidePanel.MoveType.Right, SendMessageOptions.DontRequireReceiver);
			}
			
			return;
		}
	}
}
