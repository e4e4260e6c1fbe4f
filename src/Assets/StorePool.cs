/*
 * Fetches one category of store items from the web service and keeps them as a list that the panel
 * and slot loaders read by index. Init shows a loading dialog, requests the list for the game
 * version and category, and parses the reply with InitXML. On success it tells the StoreGlide
 * panel through GetStoreSuccess and removes the dialog. On failure it switches the dialog to an
 * error state, whose OK button retries the same category and whose Cancel button returns to the
 * menu. Get returns null outside the list.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class StorePool : MonoBehaviour
{
		public GameObject m_PrefabLoadStore;
		/// <summary>
		/// Last requested category, kept so that OK can retry it.
		/// </summary>
		private int m_iType;
		
		private GameObject m_goLoadStore;
		private UISprite m_usTip;
		private GameObject m_goBomb;
		private GameObject m_goLoop;
		private GameObject m_goOK;
		private GameObject m_goCancel;
		/// <summary>
		/// Parsed StoreItem entries in the order of the reply.
		/// </summary>
		private ArrayList m_arMusics = new ArrayList();

		public void OnOKClick()
		{
				StartCoroutine(Init(m_iType));
		}
	
		public void OnCancelClick()
		{
				Load.LoadScence(Scence.Menu);
		}
		
		public IEnumerator Init(int iType)
		{
				m_iType = iType;
				
				// The dialog is built once and reused across retries. It is destroyed and nulled
				// only on success, so the next load builds a new one.
				if (m_goLoadStore == null) {
						m_goLoadStore = Unitil.AddChild(gameObject, m_PrefabLoadStore, new Vector3(0.0f, 0.0f, -500.0f));
						Unitil.FindChildTransformComponent<UIButtonMessage>(m_goLoadStore, "OK").target = gameObject;
						Unitil.FindChildTransformComponent<UIButtonMessage>(m_goLoadStore, "Cancel").target = gameObject;
						m_usTip = Unitil.FindChildTransformComponent<UISprite>(m_goLoadStore, "LoadTip");
						m_goBomb = Unitil.FindChildGameObject(m_goLoadStore, "Sprite (GetStoreBomb)");
						m_goLoop = Unitil.FindChildGameObject(m_goLoadStore, "Sprite (Loop)");
						m_goOK = Unitil.FindChildGameObject(m_goLoadStore, "OK");
						m_goCancel = Unitil.FindChildGameObject(m_goLoadStore, "Cancel");
				}
				m_usTip.spriteName = "LoadTip1";
				m_usTip.MakePixelPerfect();
				m_goBomb.SetActiveRecursively(false);
				m_goLoop.SetActiveRecursively(true);
				m_goOK.SetActiveRecursively(false);
				m_goCancel.SetActiveRecursively(false);
				
				Conf.Instance.AddTip();
				// Yields one frame so the loading dialog is drawn before the request starts.
				yield return 0;
				WWW www = NGUITools.OpenURL(Conf.m_strWeb + "/Store" + "?iGameVer=" + Conf.Instance.Ver + "&iType=" + iType);
				while (!www.isDone) {
						yield return 0;
				}

				bool bSuccess = false;
				// A network error and a parse failure both lead to the retry dialog.
				if (string.IsNullOrEmpty(www.error)) {
						bSuccess = InitXML(www.text);
				}
				
				if (bSuccess) {
						// The panel is reached by scene path and SendMessage, so its object path
						// and method name must stay as written.
						GameObject.Find("/UI Root (3D)/Panel/StoreGlide").SendMessage("GetStoreSuccess");
						DestroyObject(m_goLoadStore);
						m_goLoadStore = null;
						Conf.Instance.DelTip();
				} else {
						m_usTip.spriteName = "LoadTip2";
						m_usTip.MakePixelPerfect();
						m_goBomb.SetActiveRecursively(true);
						m_goLoop.SetActiveRecursively(false);
						m_goOK.SetActiveRecursively(true);
						m_goCancel.SetActiveRecursively(true);
				}
		}
		
		public bool InitXML(string strXML)
		{
				// Clearing first means a failed parse leaves the pool empty or partly filled,
				// never holding the previous category.
				m_arMusics.Clear();
				try {
						if (strXML.Length > 0) {
								// Escaped angle brackets in the reply are turned back into markup
								// before reading.
								strXML = strXML.Replace("&lt;", "<");
								strXML = strXML.Replace("&gt;", ">");
								
								StoreItem si = null;
								string strName = string.Empty;
								// Streaming parse: a Table element starts an item, and each text
								// node is assigned to the field named by the most recent tag. The
								// Table end tag finishes the item and appends it. Unknown tags are
								// ignored, and text before any Table leaves si null, which throws
								// and fails the parse.
								XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(strXML));
								reader.XmlResolver = null;
								while (reader.Read()) {
										if (reader.NodeType == XmlNodeType.Element) {
												strName = reader.Name;
												if (strName.CompareTo("Table") == 0) {
														si = new StoreItem();
												}
										} else
										if (reader.NodeType == XmlNodeType.EndElement) {
												strName = reader.Name;
												if (strName.CompareTo("Table") == 0) {
														// These run after every field of the item has been
														// read, so they see the complete entry.
														si.InitInstall();
														si.InitNew();
														si.InitBuy();
														m_arMusics.Add(si);
												}
										} else
										if (reader.NodeType == XmlNodeType.Text) {
												if (strName.CompareTo("ID") == 0) {
														si.ID = Parse.str2int(reader.Value);
												} else
												if (strName.CompareTo("Price") == 0) {
														si.Price = Parse.str2int(reader.Value);
												} else
												if (strName.CompareTo("Conf0Ver") == 0) {
														si.Conf0Ver = Parse.str2int(reader.Value);
												} else
												if (strName.CompareTo("Conf1Ver") == 0) {
														si.Conf1Ver = Parse.str2int(reader.Value);
												} else
												if (strName.CompareTo("Conf2Ver") == 0) {
														si.Conf2Ver = Parse.str2int(reader.Value);
												} else
												if (strName.CompareTo("LogoFile") == 0) {
														si.LogoFile = reader.Value;
												} else
												if (strName.CompareTo("NameFile") == 0) {
														si.NameFile = reader.Value;
												} else
												if (strName.CompareTo("MusicFile") == 0) {
														si.MusicFile = reader.Value;
												} else
												if (strName.CompareTo("Hard0File") == 0) {
														si.Hard0File = reader.Value;
												} else
												if (strName.CompareTo("Hard1File") == 0) {
														si.Hard1File = reader.Value;
												} else
												if (strName.CompareTo("Hard2File") == 0) {
														si.Hard2File = reader.Value;
												} else
												if (strName.CompareTo("New") == 0) {
														si.New = Parse.str2Bool(reader.Value);
												} else
												if (strName.CompareTo("PriceType") == 0) {
														si.PriceType = Parse.str2int(reader.Value);
												} else
												if (strName.CompareTo("Url") == 0) {
														si.Url = reader.Value;
												} else
												if (strName.CompareTo("GameVer") == 0) {
														si.GameVer = Parse.str2int(reader.Value);
												}
										}
								}
						}
				} catch {
						// Any exception while reading makes the load fail, while an empty reply
						// succeeds with no items.
						return false;
				}
				return true;
		}
		
		public int Count()
		{
				return m_arMusics.Count;
		}
		
		public StoreItem Get(int iIndex)
		{
				// Out-of-range indexes, such as the empty slots on a last page, return null
				// instead of throwing.
				if ((iIndex < 0) || (iIndex >= m_arMusics.Count)) {
						return null;
				}
				
				return m_arMusics[iIndex] as StoreItem;
		}
		
}
