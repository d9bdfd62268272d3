/*
 * Shows three dots that follow how far a scroll view's node has moved sideways.
 * setupFromScrollView must run first, since it stores the node and creates the dots. Each frame,
 * Update turns the node's offset into a page index, and updatePagers brightens that dot and dims
 * the others.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ScrollViewPager: UIComponent  {

	private const int _pagerCount = 3;

	private GameObject _scrollviewNode;
	private UIComponent[]	_pagers;

	static private AssetManager.onAssetLoaded _onPagerLoaded;

	public ScrollViewPager() {
	}

	public void	setupFromScrollView( GameObject scrollviewNode ) {

		_scrollviewNode = scrollviewNode;

		_pagers = new UIComponent[ _pagerCount ];

		for( int i = 0; i < ScrollViewPager._pagerCount; i++ ) {
		
			// Dots sit 40 units apart along x, starting at 0.
			this._pagers[ i ] = Game.instance.uiManager.createImageFromDownload(  this.gameObject, string.Empty, string.Empty, "Common/pagingdot_on.png", new Rect( 0f, 0f, 54f, 54f ), new Vector2( 27f, 27f ), new Vector2( 0.5f, 0.5f ), new Vector2( 40f * i, 0f ), (obj) => {});
			this._pagers[ i ].name = "pager_" + i;
		}
	}

	protected override void Update () { 

		base.Update();

		if( _scrollviewNode != null ) {

			float abspos = Mathf.Abs( _scrollviewNode.transform.localPosition.x );

			// The offset is taken as a fraction of the node's own width. For example, x = -150
			// with width 300 gives 0.5, so dot 1 lights.
			float pos = abspos / _scrollviewNode.GetComponent<RectTransform>().rect.width;

			if( pos <= 0.3f ) {

				this.updatePagers( 0 );

			} else if( pos > 0.3f && pos <= 0.6f ) {

				this.updatePagers( 1 );

			} else {

				this.updatePagers( 2 );
			}
		}


	}

	private void	updatePagers( int onIndex ) {

		for( int i = 0; i < ScrollViewPager._pagerCount; i++ ) {

			Image im = this._pagers[ i ].GetComponent<Image>();

			if( im != null ) {

				bool bOn = i == onIndex;

				im.color = new Color( bOn ? 1f : 0.4f, bOn ? 1f : 0.4f, bOn ? 1f : 0.4f, 1f );
			}
		}
	}
}
