/*
 * Describes a vehicle's images and settings, and keeps the settings in PlayerPrefs. Image types
 * are int codes: 0 to 5 are still images, and from 10 up the tens digit is a 1-based animation
 * frame and the units digit an orientation. VehicleImageParams names one image to load, by local
 * file path or by download URL; PrepareImagesData builds the list of them and sizes the animation
 * arrays. Raw bytes stored with SetRawImage become sprites keyed by type: types 0 and 1 on the
 * first image read, and the rest in ProcessAdditionalTextures. Save and LoadFromPrefs keep the
 * fields as one ';'-joined string under the vehicle id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VehicleImageParams {
	public string vehicleId;
	public string onlineUrl = string.Empty;
	public int index;
	public int type;
	public bool isToBeDownloaded;
	public int downloadTries;

	/// <summary>
	/// For a local image, Url returns the file URI and backupOnlineSource is only stored; type
	/// stays 0 until the caller sets it.
	/// </summary>
	public VehicleImageParams (int withIndexValue, string withId, string backupOnlineSource = null) {
		this.index = withIndexValue;
		this.vehicleId = withId;
		this.onlineUrl = backupOnlineSource;
		this.isToBeDownloaded = false;
	}

	/// <summary>
	/// For a download, only the URL is set, and Url returns it as given.
	/// </summary>
	public VehicleImageParams (string atOnlineAddress) {
		this.onlineUrl = atOnlineAddress;
		this.isToBeDownloaded = true;
	}

	static public string Filename(string vehicleName, int imgType) {
		var typeString = ImgTypeToString (imgType);
		return 
			vehicleName + 
			"_" + 
			typeString +
			".png";
	}

	/// <summary>
	/// dataPath is joined directly to the file name, so it must already end with a separator.
	/// </summary>
	static public string FilePath(string vehicleName, int type) {
		return VehicleDatabase.dataPath + Filename (vehicleName, type);		
	}

	public string Url () {
		if (isToBeDownloaded) {
			return this.onlineUrl;
		}
		return LocalUrl ();
	}

	public string FilePath () {
		return FilePath (this.vehicleId, this.type);
	}

	public string LocalUrl () {
		return new Uri(this.FilePath()).AbsoluteUri;
	}

	/// <summary>
	/// Still types map to a name through the orientation constants, and a type with no match gives
	/// an empty string. From 10 up a type is split, e.g. 35 into base index 3 and orientation 5,
	/// and the base index is appended to the anim name.
	/// </summary>
	static public string ImgTypeToString (int typeAsInt) {
		var typeString = string.Empty;
		if (typeAsInt < 10) {
			if (typeAsInt == VehicleOrientation.Down) {
				typeString = "down";
			} else if (typeAsInt == VehicleOrientation.Up) {
				typeString = "up";
			} else if(typeAsInt == VehicleOrientation.SnowDown) {
				typeString = "snowDown";
			} else if(typeAsInt == VehicleOrientation.SnowUp) {
				typeString = "snowUp";
			} else if(typeAsInt == VehicleOrientation.ShadowDown) {
				typeString = "shadowDown";
			} else if(typeAsInt == VehicleOrientation.ShadowUp) {
				typeString = "shadowUp";
			}
		} else {
			var baseTypeIndex = typeAsInt / 10;
			typeAsInt = typeAsInt % 10;

			if (typeAsInt == VehicleOrientation.Down) {
				typeString = "animDown";
			} else if (typeAsInt == VehicleOrientation.Up) {
				typeString =  "animUp";
			} else if(typeAsInt == VehicleOrientation.ShadowDown) {
				typeString = "animShadowDown";
			} else if(typeAsInt == VehicleOrientation.ShadowUp) {
				typeString = "animShadowUp";
			}

			typeString += baseTypeIndex.ToString();
		}
		return typeString;
	}
}

[Serializable]
public class VehicleEntry {
	public string name;
	public string id;
	public bool published;
	public bool snowOnly;
	public int cost;
	public string category;
	public string categoryStringId;
	public int unlockLevel;
	public DateTime unlockDate = DateTime.MinValue;
	public bool isRecentlyUnlocked;
	public bool isPurchased;
	public float scaleFactor;
	public float texSizeCompensation;
	public Vector2 carOffset;
	public Vector2 markerOffset;
	public Vector3 flameOffsetUp;
	public Vector3 flameOffsetDown;
	public float shadowScale;
	public float hoverDistance;
	public bool customCollider;
	/// <summary>
	/// These collider defaults are replaced on load only for entries saved with customCollider
	/// true.
	/// </summary>
	public Vector2 colliderPosition = new Vector2(2, 13);
	public Vector2 colliderSize = new Vector2(190, 125);    
	public float colliderAngle = 28f;
    /// <summary>
    /// -1 is also what LoadFromPrefs writes back when these fields fail to parse.
    /// </summary>
    public float recoveryFactor = -1f;
    public int livesDamage = -1;

	/// <summary>
	/// Orientation values are used as image-type keys, so they must match the
	/// still types 0 to 5.
	/// </summary>
	public Sprite imageDown {
		get {
			return GetImage (VehicleOrientation.Down);
		}
		set {
			SetImage (value, VehicleOrientation.Down);
		}
	}

	public Sprite imageUp {
		get {
			return GetImage (VehicleOrientation.Up);
		}
		set {
			SetImage (value, VehicleOrientation.Up);
		}
	}

	public Sprite imageSnowDown {
		get {
			return GetImage (VehicleOrientation.SnowDown);
		}
		set {
			SetImage (value, VehicleOrientation.SnowDown);
		}
	}

	public Sprite imageSnowUp {
		get {
			return GetImage (VehicleOrientation.SnowUp);
		}
		set {
			SetImage (value, VehicleOrientation.SnowUp);
		}
	}

	public Sprite imageShadowUp
	{
		get
		{
			return GetImage(VehicleOrientation.ShadowUp, isToBeNullable: true);
		}
		set
		{
			SetImage(value, VehicleOrientation.ShadowUp);
		}
	}
	public Sprite imageShadowDown
	{
		get
		{
			return GetImage(VehicleOrientation.ShadowDown, isToBeNullable: true);
		}
		set
		{
			SetImage(value, VehicleOrientation.ShadowDown);
		}
	}

	/// <summary>
	/// Both shadow types must be present and non-null; SetImage can store null, so a key alone is
	/// not enough.
	/// </summary>
	public bool isShadowAvailable {
		get {
			return this.vehicleImages.ContainsKey (VehicleOrientation.ShadowDown) && this.vehicleImages.ContainsKey (VehicleOrientation.ShadowUp) &&
				this.vehicleImages [VehicleOrientation.ShadowDown] != null && 
				this.vehicleImages [VehicleOrientation.ShadowUp] != null;
		}
	}

	private Dictionary<int, Sprite> vehicleImages = new Dictionary<int, Sprite>();
	private Dictionary<int, byte[]> baseRawTextures = new Dictionary<int, byte[]>();
	private Dictionary<int, byte[]> addRawTextures = new Dictionary<int, byte[]>();

	/// <summary>
	/// A missing type falls back to type ofType % 2, so type 4 returns type 0 and type 5 returns
	/// type 1; the shadow getters pass isToBeNullable and get null instead of a body sprite.
	/// </summary>
	public Sprite GetImage(int ofType, bool isToBeNullable = false) {
		if (baseRawTextures.Count > 0) {
			ProcessRawTextures (baseRawTextures);
		}

		if (vehicleImages.ContainsKey (ofType)) {
			return vehicleImages [ofType];
		}
		var backupType = ofType % 2;
		if (false == isToBeNullable && vehicleImages.ContainsKey(backupType)) {
			return vehicleImages [backupType];
		}
		return null;				
	}

	public void SetImage(Sprite toBeSet, int ofType) {
		if (vehicleImages.ContainsKey (ofType)) {
			vehicleImages [ofType] = toBeSet;
		} else {
			vehicleImages.Add (ofType, toBeSet);
		}
	}

	public void SetRawImage(byte[] toBeSet, int ofType) {
		// Types 0 and 1 go to the base set, decoded on first image read; all others wait for
		// ProcessAdditionalTextures.
		var target = (ofType > 1) ? addRawTextures : baseRawTextures;

		if (target.ContainsKey (ofType)) {
			target [ofType] = toBeSet;
		} else {
			target.Add (ofType, toBeSet);
		}
	}

	public Sprite[] imageDownAnimations;
	public Sprite[] shadowDownAnimations;
	public Sprite[] imageUpAnimations;
	public Sprite[] shadowUpAnimations;
	public bool markerShadow;

	/// <summary>
	/// The arrays must already be sized by PrepareImagesData. The slot is type / 10 − 1, so type 21
	/// fills slot 1, matching the (index + 1) * 10 codes built there.
	/// </summary>
	public void SetAnimationImage(Sprite sprite, int imageIndex, int type) {		
		if (type < 10) {
			return;
		}

		var typeString = VehicleImageParams.ImgTypeToString (type);
		// Dropping the last character removes the digit that ImgTypeToString appended, e.g.
		// "animUp2" becomes "animUp".
		typeString = typeString.Remove (typeString.Length - 1, 1);

		imageIndex = type / 10 - 1;

		if (typeString == "animDown") {
			imageDownAnimations [imageIndex] = sprite;
		} else if (typeString == "animUp") {
			imageUpAnimations [imageIndex] = sprite;
		} else if (typeString == "animShadowDown") {
			shadowDownAnimations [imageIndex] = sprite;
		} else if (typeString == "animShadowUp") {
			shadowUpAnimations [imageIndex] = sprite;			
		}
	}

	/// <summary>
	/// Each entry becomes a centre-pivoted sprite over the whole decoded texture and replaces any
	/// sprite of the same type.
	/// </summary>
	private void ProcessRawTextures (Dictionary<int, byte[]> dataSource) {
		foreach (var entry in dataSource) {
			// The 1×1 size is a placeholder; LoadImage resizes the texture to the decoded image.
			Texture2D tex = new Texture2D (1, 1);
			tex.LoadImage (entry.Value);

			Sprite sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), Vector2.one * 0.5f);
			this.SetImage (sprite, entry.Key);
		}
	}

	/// <summary>
	/// Types from addRawTextures, animation frames included, also land in vehicleImages, so
	/// imagesCount counts them.
	/// </summary>
	public void ProcessAdditionalTextures() {
		if (baseRawTextures.Count > 0) {
			ProcessRawTextures (baseRawTextures);
		}
		ProcessRawTextures (addRawTextures);
	}

	public int imagesCount
	{
		get {
			return vehicleImages.Count;
		}
	}

	/// <summary>
	/// Only decoded sprites count, so bytes still waiting in baseRawTextures leave this false until
	/// GetImage or ProcessAdditionalTextures has run.
	/// </summary>
	public bool isReadyToDisplay {
		get	{
			return (vehicleImages.ContainsKey (VehicleOrientation.Down) && 
					vehicleImages.ContainsKey (VehicleOrientation.Up));
		}
	}

	/// <summary>
	/// Writes 26 fields whose positions LoadFromPrefs reads by index. They are: 0 name, 1 id, 2
	/// category, 3 cost, 4 unlockLevel, 5 and 8 isRecentlyUnlocked, 6 isPurchased, 7 unlockDate as
	/// binary, 9 scaleFactor, 10 carOffset, 11 markerOffset, 12 shadowScale, 13 hoverDistance, 14
	/// texSizeCompensation, 15 and 16 the flame offsets, 17 to 19 the collider position, size and
	/// angle, 20 customCollider, 21 recoveryFactor, 22 livesDamage, 23 published, 24
	/// categoryStringId and 25 snowOnly. New fields must go at the end.
	/// </summary>
	public void Save(bool isToSaveImages = true) {
		var data = this.StringedData(
			this.name, 
			this.id, 
			this.category, 
			this.cost, 
			this.unlockLevel, 
			this.isRecentlyUnlocked, 
			this.isPurchased, 
			this.unlockDate.ToBinary(), 
			this.isRecentlyUnlocked, 
			this.scaleFactor, 
			this.carOffset, 
			this.markerOffset, 
			this.shadowScale, 
			this.hoverDistance, 
			this.texSizeCompensation, 
			this.flameOffsetUp, 
			this.flameOffsetDown, 
			this.colliderPosition, 
			this.colliderSize,
			this.colliderAngle,
			this.customCollider,
            this.recoveryFactor,
            this.livesDamage,
            this.published,
            this.categoryStringId,
            this.snowOnly
		);

		// The whole record is one PlayerPrefs string keyed by id, so no value may contain ';'.
		PlayerPrefs.SetString (this.id, data);
		PlayerPrefs.Save ();
	}

	private string StringedData (params object[] inCorrectOrder) {
		var result = string.Empty;
		foreach (var item in inCorrectOrder) {
			// Values are joined with ';' and ToString; vectors come out as "(x, y)", which the
			// loader trims and splits on ", " (a decimal comma has no space after it).
			result += item.ToString() + ';';	
		}

		return result;
	}

	public bool LoadFromPrefs () {
		// When the key is absent, the method returns false and leaves every field unchanged.
		if (PlayerPrefs.HasKey (this.id)) {
			// Only the closing ';' is dropped, so an empty string field such as category keeps its
			// index.
			string[] data = PlayerPrefs.GetString (this.id).TrimEnd (';').Split (new Char[]{';'});
			this.name = data[0];
			this.id = data[1];
			this.category = data[2];
            // Entries older than 21 fields lack the collider data, and older than 25 the category
            // string id; those keep their defaults.
            if(data.Length > 24) {
                this.categoryStringId = data[24];
            }
			// int.Parse and bool.Parse throw on a malformed value, unlike the TryParse reads
			// below.
			this.cost = int.Parse(data[3]);
			this.unlockLevel = int.Parse(data[4]);
			this.isRecentlyUnlocked = bool.Parse(data[5]);
			this.isPurchased = bool.Parse(data[6]);
            if(data.Length > 20) 
            {
                this.customCollider = bool.Parse(data[20]);
                // The position, size and angle at 17 to 19 are read only when customCollider is
                // true; otherwise the field defaults stay.
                if(this.customCollider) 
                {
                    this.colliderPosition = Vector2.zero;
                    string[] vector = data[17].Trim(new char[]{'(', ')'}).Split(new string[]{", "}, StringSplitOptions.None);
                    float.TryParse(vector[0], out this.colliderPosition.x);
                    float.TryParse(vector[1], out this.colliderPosition.y);
                    this.colliderSize = Vector2.one;
                    vector = data[18].Trim(new char[]{'(', ')'}).Split(new string[]{", "}, StringSplitOptions.None);
                    float.TryParse(vector[0], out this.colliderSize.x);
                    float.TryParse(vector[1], out this.colliderSize.y);
                    this.colliderAngle = 0;
                    float.TryParse(data[19], out this.colliderAngle);
                }
            }
			if (data.Length > 7) {
				// ToBinary and FromBinary keep the DateTime's Kind across the round trip.
				this.unlockDate = DateTime.FromBinary(Convert.ToInt64(data[7]));
				this.isRecentlyUnlocked = bool.Parse(data[8]);
				this.scaleFactor = 1f;
				this.texSizeCompensation = 1f;
				float.TryParse(data[9], out this.scaleFactor);
				float.TryParse(data[14], out this.texSizeCompensation);
				this.carOffset = Vector2.zero;
	            // A vector such as "(1.5, -2)" is trimmed to "1.5, -2" and split on ", " into
	            // "1.5" and "-2".
	            string[] vector = data[10].Trim(new char[]{'(', ')'}).Split(new string[]{", "}, StringSplitOptions.None);
	            float.TryParse(vector[0], out this.carOffset.x);
	            float.TryParse(vector[1], out this.carOffset.y);
				this.markerOffset = Vector2.zero;
	         	vector = data[11].Trim(new char[]{'(', ')'}).Split(new string[]{", "}, StringSplitOptions.None);
	            float.TryParse(vector[0], out this.markerOffset.x);
	            float.TryParse(vector[1], out this.markerOffset.y);
	            this.flameOffsetUp = Vector3.zero;
	         	vector = data[15].Trim(new char[]{'(', ')'}).Split(new string[]{", "}, StringSplitOptions.None);
	            float.TryParse(vector[0], out this.flameOffsetUp.x);
	            float.TryParse(vector[1], out this.flameOffsetUp.y);
	            float.TryParse(vector[2], out this.flameOffsetUp.z); 	
	            this.flameOffsetDown = Vector3.zero;
	         	vector = data[16].Trim(new char[]{'(', ')'}).Split(new string[]{", "}, StringSplitOptions.None);            
	            float.TryParse(vector[0], out this.flameOffsetDown.x);
	            float.TryParse(vector[1], out this.flameOffsetDown.y);
	            float.TryParse(vector[2], out this.flameOffsetDown.z); 	
			}
			// shadowScale and hoverDistance are reset before each optional read, so entries too
			// short for them get 1 and 0.
			this.shadowScale = 1f;
			if (data.Length > 12) {
				float.TryParse(data[12], out this.shadowScale); 
			}
			this.hoverDistance = 0f;
			if (data.Length > 13) {
				float.TryParse(data[13], out this.hoverDistance); 
			}
            
            // Entries with 24 or 25 fields lack snowOnly, which stays false.
            if(data.Length > 23) 
            {
                if(false == float.TryParse(data[21], out this.recoveryFactor)) {
                    this.recoveryFactor = -1f;
                }
                if(false == int.TryParse(data[22], out this.livesDamage)) {
                    this.livesDamage = -1;
                }
                if (false == bool.TryParse(data[23], out this.published)) {
                    this.published = false;
                }
                // The length check short-circuits, so index 25 is never read from a shorter entry.
                if (data.Length < 26 || false == bool.TryParse(data[25], out this.snowOnly)) {
                    this.snowOnly = false;
                }
            }

			return true;
		}
		return false;
	}

	/// <summary>
	/// Lists the six still types 0 to 5, then two types per animation frame from the counts stored
	/// under id + "animCount" and id + "shadowAnimCount"; an animCount of 2 gives types 10, 11, 20
	/// and 21. A missing count reads as 0 and gives empty arrays, which SetAnimationImage fills
	/// later.
	/// </summary>
	public List<VehicleImageParams> PrepareImagesData(int withIndexValueOf) {
		List<VehicleImageParams> vehicleDataList = new List<VehicleImageParams>();
		for (int j = 0; j < 6; j++) {
			VehicleImageParams params_down = new VehicleImageParams (withIndexValueOf, this.id);
			params_down.type = j;
			vehicleDataList.Add (params_down);
		}

		var length = PlayerPrefs.GetInt (this.id + "animCount");
		imageDownAnimations = new Sprite[length];
		imageUpAnimations = new Sprite[length];
		for (int index = 0; index < length; index++) {
			VehicleImageParams params_down = new VehicleImageParams (withIndexValueOf, this.id);
			params_down.type = (index + 1) * 10;
			vehicleDataList.Add (params_down);

			VehicleImageParams params_up = new VehicleImageParams (withIndexValueOf, this.id);
			params_up.type = (index + 1) * 10 + 1;
			vehicleDataList.Add (params_up);
		}

		length = PlayerPrefs.GetInt (this.id + "shadowAnimCount");
		shadowDownAnimations = new Sprite[length];
		shadowUpAnimations = new Sprite[length];
		for (int index = 0; index < length; index++) {
			VehicleImageParams params_down = new VehicleImageParams (withIndexValueOf, this.id);
			params_down.type = (index + 1) * 10 + 4;
			vehicleDataList.Add (params_down);

			VehicleImageParams params_up = new VehicleImageParams (withIndexValueOf, this.id);
			params_up.type = (index + 1) * 10 + 5;
			vehicleDataList.Add (params_up);
		}

		return vehicleDataList;
	}

	/// <summary>
	/// Only the record under id is deleted; the animCount and shadowAnimCount keys stay.
	/// </summary>
	public void ClearPrefs() {
		if (PlayerPrefs.HasKey(id)) {
			PlayerPrefs.DeleteKey(id);
		}
	}
}
