/*
 * Drives the level map screen. It gathers one Cell per level from scene objects named "1" to
 * maxLevel and marks each as done, open or closed relative to currentLevel. It places the car on
 * the current cell and scrolls the vertical scrollbar to it, and GoToTheNextLevel advances the
 * level and re-runs the cell and hint updates. The background and mask come from Resources in a
 * normal or snow variant, and on low-memory devices their part sprites are unloaded or reloaded by
 * distance. Children of the mask and of the flying-vehicle target are reordered by height so lower
 * objects draw over higher ones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;


	public class MapLogic: MonoBehaviour
    {
		public Canvas canvas;

		[HideInInspector]
		public int currentLevel = 0;

		/// <summary>
		/// Added to the scroll value when the current cell sits below 0.75 of the map's height, and
		/// subtracted above it.
		/// </summary>
		public float mapOffset = 0.05f;

		/// <summary>
		/// Extra scroll added in UpdateMapPosition when selectedCar contains "a_".
		/// </summary>
		public float flyingOffset = 0.01f;

		public GameObject visibleCloud;
        public GameObject visibleCloud2;


        public GameObject tutorialCoins;

        public GameObject tutorialDonuts;

        public GameObject tutorialQuestions;

        private CarLogic _car;

        public CarLogic carLogic
        {
            get
            {
                if(_car == null)
                {
                    _car = FindObjectOfType<CarLogic>();
                }

                return _car;
            }
        }

        /// <summary>
        /// Index i holds the Cell for level i. InitCells fills it once in Start, and most methods
        /// index it directly, so Start must run before them.
        /// </summary>
        private List<Cell> cells = new List<Cell>();
		
		/// <summary>
		/// currentLevel equal to maxLevel is a valid state: the car then stays on the last cell,
		/// index maxLevel - 1.
		/// </summary>
		public int maxLevel = 167;

        public Scrollbar scrollbarVertical;

		public GameObject handler;
		
		public Scrollbar scrollbarHorizontal;

        private Image facebookMessageIcon;
        
        private Text facebookMessageCount;

        private Image shopNewIcon;

        private Text shopNewCount;
		
		private BottomNavigationController _bottomNavigation;
		
		public MapScaler scaler;
		
		public bool useSnow = false;
		
		public GameObject background;
		
		public RectTransform backgroundParent;
		
		public RectTransform backgroundTarget;
		
		public RectTransform pointsLayer;
		
		public GameObject mask;
		
		public RectTransform maskParent;
		
		public RectTransform maskTarget;
		
		public ParticleSystem snowParticles;

        public bool isCarMoving = false;
		
		public MapLocationManager mapLocations;
		
		/// <summary>
		/// Keyed "childIndex:backgroundChildIndex", so "2:5" is the third image of the sixth
		/// background child; CreateBackground rebuilds it.
		/// </summary>
		public Dictionary<string, Image> images = null;
		
		/// <summary>
		/// Set by CreateBackground from system memory; HideUnusedTextures does nothing while it is
		/// false.
		/// </summary>
		public bool unloadMap = false;

        public RectTransform mapTop;

        public RectTransform mapBot;
		
		public string backgroundPrefabName = "BackgroundMap";
		
		public string backgroundSnowPrefabName = "BackgroundMapSnow";
		
		public string maskPrefabName = "MaskLayer";
		
		public string maskSnowPrefabName = "MaskLayerSnow";
		
		public Vector2 maskOffsetMin = Vector2.zero;
		
		public Vector2 maskOffsetMax = Vector2.zero;
		
		public float swapSnowMin = 300;
		public float swapSnowMax = 600;
		
		public float swapNormalMin = 60;
		public float swapNormalMax = 300;
		
		protected float swapInterval = 300;

		public GameObject ChallengeMarkerPrefab;

		public RectTransform ChallengeMarkerLayer;

		public Dictionary<string, ChallengeMarker> ChallengeMarkersCollection = new Dictionary<string, ChallengeMarker>();

		/// <summary>
		/// Setting transform.parent keeps world scale, so the scale is reset to one after the move.
		/// The marker is returned hidden and is not added to ChallengeMarkersCollection.
		/// </summary>
		public ChallengeMarker InitPlayerChallengeMarker()
		{
			GameObject marker = Instantiate(ChallengeMarkerPrefab);
			marker.transform.parent = ChallengeMarkerLayer;
			marker.transform.localScale = Vector3.one;
			ChallengeMarker markerScript = marker.GetComponent<ChallengeMarker>();
			
			markerScript.ShowHidden();
			
			return markerScript;
		}
		
		public Cell GetCellForLevel(int level)
		{
			// Returns null rather than throwing for out-of-range levels, including before
			// InitCells has run.
			if (level < 0 || level >= cells.Count)
			{
				return null;
			}

			return cells[level];
		}

		/// <summary>
		/// Each level needs a scene object named by its number; the object named "1" lands at index
		/// 0. If a name has no match, Find returns null and the GetComponent call throws.
		/// </summary>
		private void InitCells()
		{
			for (int i = 1; i <= maxLevel; i++) 
			{
				Cell cell = GameObject.Find(i.ToString()).GetComponent<Cell>();
				cells.Add(cell);
			}
		}

		public void UpdateCells()
		{
			// Example: maxLevel 167 and currentLevel 167 clamp to 166, so cells 0 to 165 get the
			// done sprite and cell 166 is treated as current.
			int targetLevel = Mathf.Clamp(currentLevel, 0, maxLevel - 1);
			for (int i = 0; i < cells.Count; i++)
			{
				if(i < targetLevel)
				{
					cells[i].SetDoneSprite();
					cells[i].SetActiveCell(true);
				}
				else if(i == targetLevel)
				{
					cells[i].SetDoneSprite(false);
                    // The current cell opens only for an unbroken aircraft; ShouldShowCellForLevel
                    // applies the same rule.
                    if (mapLocations.playerCar.IsAircraft && !mapLocations.playerCar.IsBroken)
                    {
                        cells[i].SetActiveCell(true);
                    }
                    else
                    {
                        cells[i].SetActiveCell(false);
                    }

                    // The current cell may be the last one, so the next cell is opened only if it
                    // exists.
                    if (i + 1 < cells.Count)
					{
						cells[i + 1].SetActiveCell(true);
					}
				}
				else
				{
					// Cells ahead lose the done sprite, and those past the next one close, as after a
					// reset to level 0.
					cells[i].SetDoneSprite(false);
					if (i > targetLevel + 1)
					{
						cells[i].SetActiveCell(false);
					}
				}
			}
		}

	    /// <summary>
	    /// Levels up to one past the clamped current level count as shown when no car is given or
	    /// the car is an unbroken aircraft; later levels never do.
	    /// </summary>
	    public bool ShouldShowCellForLevel(int level, CarLogic carScript)
	    {
            int targetLevel = Mathf.Clamp(currentLevel, 0, maxLevel - 1);
            if (level <= targetLevel + 1)
            {
                if (carScript == null)
                    return true;

                if (carScript.IsAircraft && !carScript.IsBroken)
                    return true;

                return false;
            }

            return false;

		}
		
		private void CheckStartClouds(bool levelFailed = false)
		{
		    // Stops any earlier check by name first, so only one waits on popups and the final
		    // hint state comes from the latest call; it is started by name for that.
		    StopCoroutine("CheckStartCloudsCoroutine");
		    StartCoroutine("CheckStartCloudsCoroutine", levelFailed);
		}

	    /// <summary>
	    /// Polls every 0.1 s until the PopupManager allows a popup and then switches every hint
	    /// off. It re-enables them in priority order, and the questions hint or the challenge cloud
	    /// ends the check so that lower hints stay hidden.
	    /// </summary>
	    private IEnumerator CheckStartCloudsCoroutine(bool levelFailed = false)
	    {
	        PopupManager popups =  FindObjectOfType<PopupManager>();
	        while (!popups.CanDisplayPopup())
	        {
	            yield return new WaitForSeconds(0.1f);
	        }

	        visibleCloud.SetActive(false);
	        visibleCloud2.SetActive(false);
	        tutorialQuestions.SetActive(false);
	        tutorialCoins.SetActive(false);
	        tutorialDonuts.SetActive(false);

            // Reset deletes "levelWasStarted", so this first-start cloud can appear again at level
            // 0.
            if (currentLevel == 0 && !PlayerPrefs.HasKey("levelWasStarted"))
            {
                visibleCloud.SetActive(true);
            }
            else
            {
                visibleCloud.SetActive(false);
            }
		   
            if ((LivesCounter.CurrentAndPendingLife <= 0) && !PlayerPrefs.HasKey("questionFactoryShown"))
            {
                tutorialQuestions.SetActive(true);
                yield break;
            }
            else
            {
                tutorialQuestions.SetActive(false);
            }

		    if( currentLevel > 0 && StoreController.CanPurchaseWithCoins( 150 ) && !PlayerPrefs.HasKey("challengeWasStarted"))
            {
                visibleCloud2.SetActive(true);
                yield break;
            }
            else
            {
                visibleCloud2.SetActive(false);
            }

            // Only calls from OnLevelFailed get past here. Calls from Start, SetCarOnCurrentLevel
            // and GoToTheNextLevel stop after the challenge cloud.
            if (!levelFailed)
                yield break;

            if(!PlayerPrefs.HasKey("coinsTutorialShown"))
            {
                tutorialCoins.SetActive(true);
            }
            else
            {
                tutorialCoins.SetActive(false);
            }

            // The donuts hint waits until "coinsTutorialShown" is stored, so at most one of the
            // coins and donuts hints is visible.
            if (PlayerPrefs.HasKey("coinsTutorialShown") && !PlayerPrefs.HasKey("donutsTutorialShown"))
            {
                tutorialDonuts.SetActive(true);
            }
            else
            {
                tutorialDonuts.SetActive(false);
            }
        }

	    public void HideQuestionTutorial()
	    {
            tutorialQuestions.SetActive(false);
        }

        public void HideChallengeTutorial()
        {
            visibleCloud2.SetActive(false);
        }

        public void HideCoinsTutorial()
        {
            tutorialCoins.SetActive(false);
        }

        public void HideDonutsTutorial()
        {
            tutorialDonuts.SetActive(false);
        }

        public void OnLevelFailed()
	    {
	        CheckStartClouds(true);
	    }

	    private void HideScrollBars()
		{
			scrollbarVertical.GetComponent<Image>().enabled = false;
			scrollbarHorizontal.GetComponent<Image>().enabled = false;
			handler.GetComponent<Image>().enabled = false;
		}
		
		/// <summary>
		/// Cells must be found before UpdateCells and SetCarOnCurrentLevel index them. The
		/// scrollbar value set from currentLevel / maxLevel is overwritten by UpdateMapPosition
		/// when currentLevel is at most maxLevel. The scaler is looked up last, and
		/// ShowShopNewItems and ShowMessagesCount depend on it.
		/// </summary>
		private void Start()
		{
			HideScrollBars();
			
			CheckStartClouds();
			
			scrollbarVertical.value = (float)currentLevel / maxLevel;
			
			scrollbarHorizontal.value = 0;
			
			scrollbarVertical.size = 0.09f;
			
			scrollbarHorizontal.size = 0.2f;

			InitCells();
			
			UpdateCells();

			SetCarOnCurrentLevel();
			
			scaler = FindObjectOfType<MapScaler>();
		}

		/// <summary>
		/// For a level above maxLevel, nothing happens. Both branches run the same steps, and only
		/// the cell differs.
		/// </summary>
		public void SetCarOnCurrentLevel()
		{
			if(currentLevel < maxLevel)
			{
                carLogic.SetPos(cells[currentLevel]);
                FindObjectOfType<MapLocationManager>().UpdatePlayerLocation();
                UpdateMapPosition();
				
				CheckStartClouds();
				
				UpdateCells();
			}
		    else if (currentLevel == maxLevel)
		    {
                carLogic.SetPos(cells[currentLevel - 1]);
                FindObjectOfType<MapLocationManager>().UpdatePlayerLocation();
                UpdateMapPosition();

                CheckStartClouds();

                UpdateCells();

            }
		}

		
		/// <summary>
		/// currentLevel must be below maxLevel, because cells[currentLevel].nextCell is read. A
		/// skip cell teleports the car and starts the level at once; otherwise the delegate is
		/// passed to Move. Setting isCarMoving makes Update re-sort objects every frame. The scroll
		/// is computed before the increment, from the cell being left.
		/// </summary>
		public void GoToTheNextLevel(MapAdapter.CarControlDelegate StartLevelDelegate)
		{
            if (cells[currentLevel].skip)
            {
                carLogic.SetPos(cells[currentLevel].nextCell);
                StartLevelDelegate();
            }
            else
            {
                carLogic.Move(cells[currentLevel].nextCell, StartLevelDelegate);

                isCarMoving = true;
            }

            UpdateMapPosition();
			
			currentLevel++;
			
			UpdateCells();
			
			FindObjectOfType<GameController>().OnLevelReached(currentLevel);
			
			CheckStartClouds();
		}

        public void UpdateMapPosition()
        {
            int tmpLvl = currentLevel;

            if (currentLevel == maxLevel)
                tmpLvl = currentLevel - 1;

            float posY = cells[tmpLvl].transform.position.y - mapBot.transform.position.y;

            // Maps the cell's world y onto 0..1 between mapBot and mapTop. Example: bot 0, top 100
            // and cell 30 give 0.3; that is below 0.75, so 0.05 is added for 0.35. The Scrollbar
            // keeps its value within 0..1.
            float minMax = posY / (mapTop.transform.position.y - mapBot.transform.position.y);

            scrollbarVertical.value = minMax;

            if (scrollbarVertical.value < 0.75)
            {
                scrollbarVertical.value += mapOffset;
            }
            else
            {
                scrollbarVertical.value -= mapOffset;
            }

            if(carLogic.selectedCar.Contains("a_")) 
            {
                scrollbarVertical.value += flyingOffset;
            }
        }
		
		/// <summary>
		/// Returns progress to level 0, saves it and moves the car there. It also clears lives,
		/// question state and achievements both locally and on ParseManager.user, and deletes every
		/// hint key so the hints can reappear. The question clearing is skipped when no
		/// GameplayManager instance exists.
		/// </summary>
		public void Reset()
		{
			currentLevel = 0;

		    PlayerPrefs.SetInt("Level", currentLevel);

            SetCarOnCurrentLevel();
			
			LivesCounter.Instance.ClearData();
			
			
			if(GameplayManager.instance != null)
			{
				GameplayManager.instance.ClearQuestionNumber();
				
				GameplayManager.instance.questionManager.ClearSkippedQuestions();
			}
			
			PlayerPrefs.SetString("AchievementsUnlocked", string.Empty);
			ParseManager.user.SetData("AchievementsUnlocked", string.Empty);


			PlayerPrefs.DeleteKey ("wasTutorialShown");
            PlayerPrefs.DeleteKey("levelWasStarted");
            PlayerPrefs.DeleteKey("challengeWasStarted");
            PlayerPrefs.DeleteKey("questionFactoryShown");
            PlayerPrefs.DeleteKey("coinsTutorialShown");
            PlayerPrefs.DeleteKey("donutsTutorialShown");

            ImageQuestionUseTracker.Reset();
			TextQuestionUseTracker.Reset();
		}
		
		
		public void ShowShopNewItems(int count)
		{
			// Looked up on first use from the scaler's current bottom bar and then cached, so
			// scaler must already be set.
			if(_bottomNavigation == null)
			{
				_bottomNavigation = scaler.currentBottomBar.GetComponent<BottomNavigationController>();
			}
			
			_bottomNavigation.SetVehiclesCounter(count);
		}
		
		public void ShowMessagesCount(int count)
		{
			if(_bottomNavigation == null)
			{
				_bottomNavigation = scaler.currentBottomBar.GetComponent<BottomNavigationController>();
			}
			
			_bottomNavigation.SetMessagesCounter(count);
		}
		
		public void HideUnusedTextures()
		{
			HideUnusedTextures(false);
		}
		
		/// <summary>
		/// A sprite further than 35 units from y = 0 is detached and unloaded (with all, every
		/// sprite is). An image within 15 units with no sprite is reloaded. Images between 15 and
		/// 35 keep their current state.
		/// </summary>
		public void HideUnusedTextures(bool all)
		{
			if(images == null || images.Count < 1)
			{
				return;
			}
			
			if(!unloadMap)
			{
				return;
			}
			List<Sprite> sprites = new List<Sprite>();
			foreach(KeyValuePair<string, Image> img in images)
			{
				float distance = GetDistance(img.Value.transform);
				if((distance > 35) || all)
				{
					if(img.Value.sprite != null)
					{
						sprites.Add(img.Value.sprite);
						img.Value.sprite = null;
					}
				}
				else if(distance < 15 && img.Value.sprite == null)
				{
					StartCoroutine(LoadSpriteTexture(img));
				}
			}
			
			for(int i = 0; i < sprites.Count; i++)
			{
				Resources.UnloadAsset(sprites[i]);
			}
		}
		
		/// <summary>
		/// The image's index j within its background child gives the part number j + 1; that
		/// child's index i gives the cell number i + 1. Example: index 2 of child 5 on the normal
		/// map loads Part3 with the suffix _03_06. The method returns at once if a sprite was set
		/// after the coroutine was started.
		/// </summary>
		private IEnumerator LoadSpriteTexture(KeyValuePair<string, Image> img)
		{
			if(img.Value.sprite != null)
				yield break;
			
			StringBuilder pathBuilder = new StringBuilder();
			
			if(useSnow)
				pathBuilder.Append("SnowMap/Part");
			else
				pathBuilder.Append("MapV4/Part");
			
			int partNumber = img.Value.transform.GetSiblingIndex() + 1;
			
			int cellNumber = img.Value.transform.parent.GetSiblingIndex() + 1;
			
			pathBuilder.Append(partNumber);
			
			pathBuilder.Append("/SimpSonMap_");
			
			pathBuilder.Append(partNumber.ToString("00"));
			
			pathBuilder.Append("_");
			
			pathBuilder.Append(cellNumber.ToString("00"));
			
			ResourceRequest request = Resources.LoadAsync<Sprite>(pathBuilder.ToString());
			
			while(!request.isDone)
			{
				yield return null;
			}
			
			img.Value.sprite = request.asset as Sprite;
		}
		
		/// <summary>
		/// Vehicle objects are first moved out of the mask so destroying the mask does not take
		/// them along. Sprites are unloaded only when unloadMap is set.
		/// </summary>
		public void RemoveBackground()
		{
			RemoveItemsFromMask();
			HideUnusedTextures(true);
			if(background != null)
			{
                Destroy ( background);
            }
            if(mask != null)
            {
                Destroy(mask);
            }
		}
		
		public void CreateBackground()
		{

			// Devices with more than 1000 MB keep every background sprite loaded; smaller ones
			// turn on distance-based unloading.
			if( SystemInfo.systemMemorySize > 1000f )
			{
				unloadMap = false;
			}
			else
			{
				unloadMap = true;
			}
			
			if(background != null)
			{
				RemoveBackground();
			}

			if ( useSnow)
            {
				background = Instantiate( Resources.Load<GameObject>(backgroundSnowPrefabName));
			}
            else
            {
                background = Instantiate(Resources.Load<GameObject>(backgroundPrefabName));
            }

            background.transform.SetParent(backgroundParent);
            background.transform.localScale = backgroundTarget.localScale;
			background.transform.SetAsFirstSibling();
			background.GetComponent<TargetFollower>().target = backgroundTarget;
			
			
			if(useSnow)
				mask = Instantiate(Resources.Load<GameObject>(maskSnowPrefabName));
			else
				mask = Instantiate(Resources.Load<GameObject>(maskPrefabName));
				
			mask.transform.SetParent(maskParent);
			mask.transform.localScale = maskTarget.localScale;
			(mask.transform as RectTransform).offsetMin = maskOffsetMin;
			(mask.transform as RectTransform).offsetMax = maskOffsetMax;
			// The mask goes to sibling index 1 under maskParent, and the car is re-parented into
			// it through mapLocations.
			mask.transform.SetSiblingIndex(1);
			mapLocations.carParent = mask.transform;
			
			if(VehicleDatabase.isLoaded)
			{
				mapLocations.UpdateLocations();
			}
			
			if(images == null)
			{
				images = new Dictionary<string, Image>();
			}
			else
			{
				images.Clear();
			}
			// Each background child is expected to have at least three children, because GetChild
			// throws for an index out of range. Keys are unique by construction, so Add cannot hit
			// a duplicate after the Clear.
			for(int i = 0; i < background.transform.childCount; i++)
			{
				Transform cell = background.transform.GetChild(i);
				if(cell != null)
				{
					for(int j = 0; j < 3; j++)
					{
						Transform img = cell.GetChild(j);
						if(img != null)
						{
							string imgName = j + ":"+ i;
							images.Add(imgName, img.GetComponent<Image>());
						}
					}
				}
			}
			AddItemsToMask();
			
			// Sorting and the texture pass are deferred by Invoke to a later frame, after the mask
			// has received its vehicle objects.
			Invoke("SortObjects", 0.01f);
			
			Invoke("HideUnusedTextures", 0.02f);
		}
		
		public void RemoveItemsFromMask()
		{
			if( mask == null)
				return;
			
		   // Matches are collected before any re-parenting, because moving a child during the scan
		   // would shift the indices.
		   List<Transform> items = new List<Transform>();
			
			for( int i = 0; i < mask.transform.childCount; i++ )
			{
				if (mask.transform.GetChild(i).tag == "VehicleObject")
				{
					items.Add(mask.transform.GetChild(i));
				}
			}
			
			for( int i = 0; i < items.Count; i++)
			{
				items[i].SetParent(pointsLayer);
			}
		}
		
		public void AddItemsToMask()
		{
			if( mask == null)
				return;
				
			List<Transform> items = new List<Transform>();
			
			for( int i = 0; i < pointsLayer.transform.childCount; i++ )
			{
				if (pointsLayer.transform.GetChild(i).tag == "VehicleObject")
				{
					items.Add(pointsLayer.transform.GetChild(i));
				}
			}
			
			for( int i = 0; i < items.Count; i++)
			{
				items[i].SetParent(mask.transform);
			}
		}
		
		/// <summary>
		/// Rebuilds the background only when the variant changes or none exists; otherwise it only
		/// refreshes textures. The car is then placed on the current cell, clamped to the last one.
		/// </summary>
		public void SetSnow( bool snow)
		{
			if(useSnow != snow || background == null)
			{
				useSnow = snow;
				
				carLogic.useSnow = snow;
				
				snowParticles.gameObject.SetActive(useSnow);
				
				CreateBackground();
			}
			else
			{
				HideUnusedTextures(false);
			}
			int tmpLvl = currentLevel;
			if(currentLevel >= cells.Count)
			{
				tmpLvl = cells.Count-1;
			}
			carLogic.SetPos(cells[tmpLvl]);
		}
		
		void Update()
		{
			// Sorts every frame while isCarMoving is true; this class never clears the flag. The S
			// key forces a sort, and the U key runs a texture pass.
			if( isCarMoving || Input.GetKeyDown(KeyCode.S))
			{
				SortObjects();
			}
			
			if(Input.GetKeyDown(KeyCode.U) && background != null)
			{
				HideUnusedTextures();
			}
		}
		
		public void OnValueChanged()
		{
			if(background != null)
			{
				HideUnusedTextures();
			}
		}
		
		/// <summary>
		/// Only world y counts, so a part's horizontal position never affects whether it is
		/// unloaded.
		/// </summary>
		public float GetDistance(Transform mapPart)
		{
			return Mathf.Abs(mapPart.position.y);
		}
		
		/// <summary>
		/// Each pass finds the child with the greatest anchored y among the first childCount - cnt
		/// children and moves it to the end. Example: y values 10, 30, 20 become 10, 20, 30, then
		/// 10, 30, 20, then 30, 20, 10. The strict &gt; comparison keeps the earliest child on a
		/// tie.
		/// </summary>
		public void SortObjects()
		{
			if(mask == null)
				return;
			RectTransform maskRect = mask.transform as RectTransform;
			RectTransform current = null;
			RectTransform last = null;
			RectTransform child = null;
			// Starts far below any real position, so the first child checked always becomes the
			// candidate.
			float lastPosY = -1e+08f;
			int cnt = 0;
			for(int i = 0; i < maskRect.childCount; i++)
			{
				lastPosY = -1e+08f;
				for(int j = 0; j < maskRect.childCount - cnt; j++)
				{
					child = maskRect.GetChild(j) as RectTransform;
					if(child.anchoredPosition.y > lastPosY)
					{
						last = current;
						current = child;
						lastPosY = child.anchoredPosition.y;
                        
                    }
				}
				if(current != null)
				{
					if(last != current)
					{
						current.SetAsLastSibling();
					}
					cnt++;
				}
			}

			//flying vehicle sorting
			maskRect = mapLocations.flyVehiclesTarget;
			current = null;
			child = null;
			lastPosY = -1e+08f;
			cnt = 0;
			for (int i = 0; i < mapLocations.flyVehiclesTarget.childCount; i++)
			{
				lastPosY = -1e+08f;
				for (int j = 0; j < (maskRect.childCount - cnt); j++)
				{
					child = maskRect.GetChild(j) as RectTransform;
					if (child.anchoredPosition.y > lastPosY)
					{
						current = child;
						lastPosY = child.anchoredPosition.y;
					}
				}

				if (current != null)
				{
					current.SetAsLastSibling();
					current = null;
					cnt++;
				}
			}
		}
	}
