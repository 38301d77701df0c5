/*
 * Keeps the texture tiling and offset of a furniture mesh's material slots in step with a global
 * material scale and the current model's scale. Start reads base tiling and offset from slots 0
 * and 1 of the MeshRenderer. FixedUpdate then multiplies those stored bases by the model's
 * FurnitureResourceInfo._scale, and also by GameMain's MaterialScale when auto-scaling applies,
 * and writes the results back on every physics step. Slot 3, when the renderer has one, mirrors
 * slot 0. The public change methods step the stored bases rather than only the materials, so their
 * edits survive the next FixedUpdate instead of being overwritten.
 */
using UnityEngine;
using UnityEngine.UI;

public class FurnitureResourceInfoMeshRender : MonoBehaviour
{
    /// <summary>
    /// This public field hides the inherited Object.name property, so code that reads it through
    /// this type gets this string, not the GameObject's name.
    /// </summary>
    public string name = "";
	public string MaterialId="";
	public string SellectedMaterialIndex="" ;
	public string SellectedMaterialTitle="" ;
	public string SellectedMyMaterialIndex="";
	/// <summary>
	/// A non-empty value is what lets FixedUpdate drive slot 1's tiling and offset; while it is
	/// empty, slot 1 keeps whatever was last written to it.
	/// </summary>
	public string SellectedPingFaIndex="";
	public string PuFaId="1";
	/// <summary>
	/// Unscaled base tiling for slot 0. FixedUpdate scales it on every step, so change this value
	/// rather than the material.
	/// </summary>
	public Vector2 _mainTextureTiling=Vector2.one;
	public Vector2 _mainTextureOffset=Vector2.zero;
	
	/// <summary>
	/// Unscaled base tiling and offset for slot 1, which FixedUpdate scales only when a PingFa
	/// selection is set.
	/// </summary>
	public Vector2 _pingFaMainTextureTiling=Vector2.one;
	public Vector2 _pingFaMainTextureOffset=Vector2.zero;
	
	/// <summary>
	/// Applies MaterialScale on top of the model scale, but only when a main camera also exists.
	/// </summary>
	public bool _autoScale=true;

	// Use this for initialization
	void Start ()
    {
        // The bases are captured only when a MeshRenderer is present. The renderer must have at
        // least two materials, because slot 1 is indexed directly.
        if (this.gameObject.GetComponent<MeshRenderer>())
        {
            _mainTextureTiling = this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureScale("_MainTex");
            _mainTextureOffset = this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureOffset("_MainTex");

            _pingFaMainTextureTiling = this.gameObject.GetComponent<MeshRenderer>().materials[1].GetTextureScale("_MainTex");
            _pingFaMainTextureOffset = this.gameObject.GetComponent<MeshRenderer>().materials[1].GetTextureOffset("_MainTex");
        }
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

	void FixedUpdate ()
    {

        // Base tiling (2,1), MaterialScale 0.5 and model _scale 3 give (3,1.5) here; the else
        // branch would give (6,3).
        if (Camera.main && GameMain.GetInstance().Model && _autoScale)
        {
			this.gameObject.GetComponent<MeshRenderer>().materials[0].SetTextureScale("_MainTex", new Vector2(_mainTextureTiling.x * GameMain.GetInstance().MaterialScale * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale, _mainTextureTiling.y * GameMain.GetInstance().MaterialScale * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale));
		} else if (GameMain.GetInstance().Model)
		{
			this.gameObject.GetComponent<MeshRenderer>().materials[0].SetTextureScale("_MainTex", new Vector2(_mainTextureTiling.x * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale, _mainTextureTiling.y * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale));
		}
		
		// The offset is written back unscaled on every step, so slot 0 always shows the stored
		// base offset.
		this.gameObject.GetComponent<MeshRenderer>().materials[0].SetTextureOffset("_MainTex", new Vector2(_mainTextureOffset.x, _mainTextureOffset.y));

        // The length check comes before indexing slot 3. The copy runs after slot 0 has been
        // written, so slot 3 receives this step's values.
        if (this.gameObject.GetComponent<MeshRenderer>().materials.Length > 3 && this.gameObject.GetComponent<MeshRenderer>().materials[3])
        {
			this.gameObject.GetComponent<MeshRenderer>().materials[3].SetTextureScale("_MainTex",this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureScale("_MainTex"));
			this.gameObject.GetComponent<MeshRenderer>().materials[3].SetTextureOffset("_MainTex",this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureOffset("_MainTex"));
		}

		// Unlike slot 0, slot 1's offset is also multiplied by the model scale: with base
		// (0.1,0.2) and _scale 2 it becomes (0.2,0.4).
		if (SellectedPingFaIndex != "") {
            this.gameObject.GetComponent<MeshRenderer>().materials[1].SetTextureScale("_MainTex", new Vector2(_pingFaMainTextureTiling.x * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale, _pingFaMainTextureTiling.y * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale));
            this.gameObject.GetComponent<MeshRenderer>().materials[1].SetTextureOffset("_MainTex", new Vector2(_pingFaMainTextureOffset.x * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale, _pingFaMainTextureOffset.y * GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._scale));
		}

	}

    /// <summary>
    /// Adds the step to the stored base X and keeps the Y/X ratio, e.g. (2,4) plus 1 gives (3,6);
    /// the step is skipped if either axis would fall to zero or below. FixedUpdate applies the
    /// model scale to the base.
    /// </summary>
    public void PingFaMainTextureTilingChange(float _mainTextureTilingSpeed)
    {
        Vector2 _mainTextureTilingTemp = _pingFaMainTextureTiling;
        if ((_mainTextureTilingTemp.x + _mainTextureTilingSpeed) > 0 && (_mainTextureTilingTemp.y + _mainTextureTilingSpeed) > 0)
        {
            var ratio= _mainTextureTilingTemp.y/_mainTextureTilingTemp.x;
            _pingFaMainTextureTiling = new Vector2(_mainTextureTilingTemp.x + _mainTextureTilingSpeed, (_mainTextureTilingTemp.x + _mainTextureTilingSpeed)* ratio);
            // This write is unscaled; the next FixedUpdate replaces it with the scaled value when
            // SellectedPingFaIndex is set.
            this.gameObject.GetComponent<MeshRenderer>().materials[1].SetTextureScale("_MainTex", _pingFaMainTextureTiling);
        }
    }

    /// <summary>
    /// Adds the step to the stored base X offset; FixedUpdate multiplies the result by the model
    /// scale before it shows.
    /// </summary>
    public void PingFaMainTextureOffsetChangeLeft(float _mainTexureOffsetSpeed)
    {
        Vector2 _mainTexureOffsetTemp = _pingFaMainTextureOffset;
        _pingFaMainTextureOffset = new Vector2(_mainTexureOffsetTemp.x + _mainTexureOffsetSpeed, _mainTexureOffsetTemp.y);
        this.gameObject.GetComponent<MeshRenderer>().materials[1].SetTextureOffset("_MainTex", _pingFaMainTextureOffset);
    }

    public void PingFaMainTextureOffsetChangeUp(float _mainTexureOffsetSpeed)
    {
        Vector2 _mainTexureOffsetTemp = _pingFaMainTextureOffset;
        // Subtracts the step from Y, so a positive step lowers the offset value.
        _pingFaMainTextureOffset = new Vector2(_mainTexureOffsetTemp.x, _mainTexureOffsetTemp.y - _mainTexureOffsetSpeed);
        this.gameObject.GetComponent<MeshRenderer>().materials[1].SetTextureOffset("_MainTex", _pingFaMainTextureOffset);
    }

    public void MainTextureOffsetChangeLeft(float _mainTexureOffsetSpeed)
    {
        // Reads the offset from the material rather than the field. Because FixedUpdate writes
        // _mainTextureOffset unscaled, the two normally agree.
        Vector2 _mainTexureOffsetTemp = this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureOffset("_MainTex");
        _mainTextureOffset = new Vector2(_mainTexureOffsetTemp.x + _mainTexureOffsetSpeed, _mainTexureOffsetTemp.y);
        this.gameObject.GetComponent<MeshRenderer>().materials[0].SetTextureOffset("_MainTex", _mainTextureOffset);
        // Slot 3, when the renderer has one, copies the new offset straight away.
        if (this.gameObject.GetComponent<MeshRenderer>().materials.Length > 3)
        this.gameObject.GetComponent<MeshRenderer>().materials[3].SetTextureOffset("_MainTex", this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureOffset("_MainTex"));
    }

    public void MainTextureOffsetChangeUp(float _mainTexureOffsetSpeed)
    {
        Vector2 _mainTexureOffsetTemp = this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureOffset("_MainTex");
        // Same as the horizontal case, but it subtracts the step from Y.
        _mainTextureOffset = new Vector2(_mainTexureOffsetTemp.x, _mainTexureOffsetTemp.y - _mainTexureOffsetSpeed);
        this.gameObject.GetComponent<MeshRenderer>().materials[0].SetTextureOffset("_MainTex", _mainTextureOffset);
        if (this.gameObject.GetComponent<MeshRenderer>().materials.Length > 3)
        this.gameObject.GetComponent<MeshRenderer>().materials[3].SetTextureOffset("_MainTex", this.gameObject.GetComponent<MeshRenderer>().materials[0].GetTextureOffset("_MainTex"));
    }

    /// <summary>
    /// Steps the stored base tiling; FixedUpdate applies the material and model scale to it.
    /// </summary>
    public void MainTextureTilingChange(float _mainTextureTilingSpeed)
    {
        Vector2 _mainTextureTilingTemp = _mainTextureTiling;
		if ((_mainTextureTilingTemp.x + _mainTextureTilingSpeed) > 0 && (_mainTextureTilingTemp.y + _mainTextureTilingSpeed) > 0)
		{
			// Keeps the Y/X proportion: (1,2) with a step of 0.5 becomes (1.5,3).
			var ratio= _mainTextureTilingTemp.y/_mainTextureTilingTemp.x;
			_mainTextureTiling = new Vector2(_mainTextureTilingTemp.x + _mainTextureTilingSpeed, (_mainTextureTilingTemp.x + _mainTextureTilingSpeed)* ratio);
        // This unscaled write lasts only until the next FixedUpdate applies the scaling.
        this.gameObject.GetComponent<MeshRenderer>().materials[0].SetTextureScale("_MainTex", _mainTextureTiling);
    }
		
	}
}
