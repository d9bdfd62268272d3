/*
 * Holds server URLs set on a component, and the asset URL joins the base and asset path.
 */
using UnityEngine;

public class ServerConfig : MonoBehaviour {

	public string		assetURI;
	public string		baseURL; 
	public string		staticHostURL;

	public string absoluteAssetsURL { get { return(this.baseURL + this.assetURI)	; }}

	public string bqAPIEndPoint;
}
