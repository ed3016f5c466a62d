/*
 * Holds the graveyard UI singleton and opens a constellation detail view, which is built once from
 * a prefab and then reused, while limiting input to menus.
 */
using System;
using UnityEngine;

public class GraveyardCanvas : MonoBehaviour
{
	public static GraveyardCanvas Instance = null;

	public GameObject heroMythPanelPrefab;

	private GameObject constellationDetailView;

	private void Awake()
	{
		GraveyardCanvas.Instance = this;
	}

	public void ShowConstellationDetail(Constellation constellation, GameObject interactor)
	{
		// Created on first use under this canvas, with zero position and size delta so its rect
		// matches its anchors.
		if (this.constellationDetailView == null)
		{
			this.constellationDetailView = global::UnityEngine.Object.Instantiate<GameObject>(this.heroMythPanelPrefab);
			this.constellationDetailView.transform.parent = base.transform;
			this.constellationDetailView.transform.localScale = Vector3.one;
			this.constellationDetailView.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			this.constellationDetailView.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		}
		ConstellationDetailViewPanel component = this.constellationDetailView.GetComponent<ConstellationDetailViewPanel>();
		component.SetConstellation(constellation);
		component.Interactor = interactor;
		this.constellationDetailView.SetActive(true);
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
	}

	public bool isShowingDetails
	{
		get
		{
			// False until the view has been created, and false while it is inactive.
			return this.constellationDetailView && this.constellationDetailView.gameObject.activeSelf;
		}
	}
}
