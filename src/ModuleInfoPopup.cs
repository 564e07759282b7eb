/*
 * Shows the details of one ship module in one of two layouts, chosen by the expert-view setting.
 * The simple layout has a category icon, the localized name and description, rows of rating dots
 * and colored stat ratings; the expert layout is one text block of numbers. Awake hides the
 * gradient, the tech-unlock price and the confirm button. PopupManager.ShowModuleInfo can reveal
 * these through ShowPriceMenu, SetPrice and ShowButtons, and then assigns module, whose setter
 * calls SetInfo. Before filling either layout, SetInfo clears first-time-flow state and ends the
 * module-drag help sequence.
 */
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class ModuleInfoPopup : Popup {

  [SerializeField]
  private GameObject m_expertContainer;

  [SerializeField]
  private GameObject m_simpleContainer;
  
  [SerializeField]
  private GameObject m_defenseContainer;

  [SerializeField]
  private GameObject m_weaponContainer;

  [SerializeField]
  private GameObject m_durabilityContainer;

  [SerializeField]
  private GameObject m_damageContainer;

  [SerializeField]
  private GameObject m_powerUseContainer;

  [SerializeField]
  private GameObject m_powerGenContainer;

  [SerializeField]
  private Text m_simpleModuleName;

  [SerializeField]
  private Text m_simpleModuleDescription;

  [SerializeField]
  private Text m_expertModuleName;

  [SerializeField]
  private Text m_expertData;

  [SerializeField]
  private Text m_defenseBallistic;

  [SerializeField]
  private Text m_defenseMissile;

  [SerializeField]
  private Text m_defenseEnergy;

  [SerializeField]
  private Text m_weaponArmor;

  [SerializeField]
  private Text m_weaponShield;

  [SerializeField]
  private List<Image> m_durabilityDots;

  [SerializeField]
  private List<Image> m_damageDots;

  [SerializeField]
  private List<Image> m_powerDots;

  [SerializeField]
  private List<Image> m_powerGenDots;

	/// <summary>
	/// These rating colors are picked by GetColor, but their names do not pair with the ratings by
	/// name: Perfect uses m_bypassColor and Excellent uses m_strongColor.
	/// </summary>
	[SerializeField]
	private Color m_bypassColor;

	[SerializeField]
	private Color m_strongColor;

	[SerializeField]
	private Color m_goodColor;

	[SerializeField]
	private Color m_averageColor;

	[SerializeField]
	private Color m_weakColor;

	[SerializeField]
	private Color m_uselessColor;

  [SerializeField]
  private Image m_simpleIcon;

  [SerializeField]
  private Image m_expertIcon;

  [SerializeField]
  private Image m_gradient;

  [SerializeField]
  private Transform m_techUnlockContainer;

  [SerializeField]
  private Button m_techYes;

  [SerializeField]
  private Text m_techUnlockPrice;

  /// <summary>
  /// Holds the module shown last; both the module setter and SetInfo write it.
  /// </summary>
  private ShipBuilding.Modules.Module m_module;

  /// <summary>
  /// Shows the module's footprint; in the simple layout it is sized last, from GetSize().
  /// </summary>
  [SerializeField]
  private ModuleInfoGrid m_sizeGrid;

  /// <summary>
  /// The popup starts with the gradient and all buy controls hidden, so a popup opened only for
  /// information shows none of them; SetInfo turns the gradient on later.
  /// </summary>
  protected void Awake() {
    m_gradient.enabled = false;
    m_techUnlockContainer.gameObject.SetActive(false);
    m_techYes.gameObject.SetActive(false);
  }

	public void ShowPriceMenu() {
		m_techUnlockContainer.gameObject.SetActive(true);
	}

	public void SetPrice(long price) {
		// TextNumberDotDivider takes the number as a string, so the price is converted with
		// ToString first.
		m_techUnlockPrice.text = TextNumberDotDivider.Convert(price.ToString());
	}

  /// <summary>
  /// This property is write-only, and assigning it is what fills the popup. PopupManager therefore
  /// sets it last, after parenting the popup and configuring its buy controls.
  /// </summary>
  public ShipBuilding.Modules.Module module {
    set {
      m_module = value;
      SetInfo(m_module);
    }
  }

  public Button techYes
  {
	  get {return m_techYes;}
  }

  public void SetInfo(ShipBuilding.Modules.Module m) {
    // Opening module info satisfies the first-time flow's forced tap, and during the Build3 step
    // the flow's dialog is also hidden.
    BehaviourSingleton<FirstTimeFlow>.Instance.data.forceModuleInfoTap = false;
    
    m_module = m;
    
    m_gradient.enabled = true;
    
    NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();

    if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Build3) {
      BehaviourSingleton<FirstTimeFlow>.Instance.HideDialog();
    }

    // Both layouts are hidden first, so only the one picked by the expert-view setting ends up
    // active.
    m_expertContainer.SetActive(false);
    m_simpleContainer.SetActive(false);
    if (BehaviourSingleton<Settings>.Instance.expertModuleView) {
      SetExpertInfo(m);
    }
    else {
      SetSimpleInfo(m);
    }
  }

  private void SetSimpleInfo(ShipBuilding.Modules.Module m){
    m_simpleContainer.SetActive(true);
      
    m_simpleIcon.sprite = BehaviourSingleton<Data.ModuleDatabase>.Instance.GetCategorySprite(m.category);

    m_simpleModuleName.text = BehaviourSingleton<Localizer>.Instance.Convert(m.moduleName);
    m_simpleModuleDescription.text = BehaviourSingleton<Localizer>.Instance.Convert(m.description);

    m_defenseContainer.SetActive(false);
    m_weaponContainer.SetActive(false);

    // Each rating row is shown only when its stat is not Off.
    m_durabilityContainer.SetActive(m.durabilityStat != ModuleGeneralStats.Off);
    m_damageContainer.SetActive(m.damageStat != ModuleGeneralStats.Off);
    m_powerUseContainer.SetActive(m.powerUseStat != ModuleGeneralStats.Off);
    m_powerGenContainer.SetActive(m.powerGenStat != ModuleGeneralStats.Off);
    // Dot i turns white when the stat's integer value is at least i, so a value of 2 lights dots
    // 0, 1 and 2 and grays dots 3 and 4. The loop reads five entries from each dot list, so every
    // list needs at least five Images.
    for(int i = 0; i < 5; i++){
      m_damageDots[i].color = (int)m.damageStat >= i ? Color.white : Color.gray;
      m_durabilityDots[i].color = (int)m.durabilityStat >= i ? Color.white : Color.gray;
      m_powerDots[i].color = (int)m.powerUseStat >= i ? Color.white : Color.gray;
      m_powerGenDots[i].color = (int)m.powerGenStat >= i ? Color.white : Color.gray;
    }

    // Category is tested as bit flags. Any weapon bit shows the armor and shield ratings; every
    // other module shows its ballistic, missile and energy defense ratings instead.
    if((m.category & ModuleCategories.Weapons) > 0) {
      m_weaponContainer.SetActive(true);
      m_weaponArmor.text = m.weaponArmorStat.ToString();
      m_weaponArmor.color = GetColor(m.weaponArmorStat);
      m_weaponShield.text = m.weaponShieldStat.ToString();
      m_weaponShield.color = GetColor(m.weaponShieldStat);
    } else {
      m_defenseContainer.SetActive(true);
      m_defenseBallistic.text = m.defenseBallisticStat.ToString();
      m_defenseBallistic.color = GetColor(m.defenseBallisticStat);
      m_defenseMissile.text = m.defenseMissileStat.ToString();
      m_defenseMissile.color = GetColor(m.defenseMissileStat);
      m_defenseEnergy.text = m.defenseEnergyStat.ToString();
      m_defenseEnergy.color = GetColor(m.defenseEnergyStat);
    }

    // Forces pending canvas layout to be rebuilt before the size grid is set.
    Canvas.ForceUpdateCanvases();

    m_sizeGrid.SetSize(m.GetSize().x, m.GetSize().y);
  }

  /// <summary>
  /// Maps a rating to its serialized color; any value not listed in the switch falls back to the
  /// weak color.
  /// </summary>
  private Color GetColor(ModuleStats moduleStats){
    switch(moduleStats){
      case ModuleStats.Average:
        return m_averageColor;
      case ModuleStats.Perfect:
        return m_bypassColor;
      case ModuleStats.Good:
        return m_goodColor;
      case ModuleStats.Excellent:
        return m_strongColor;
      case ModuleStats.Useless:
        return m_uselessColor;
      case ModuleStats.Weak:
        return m_weakColor;
    }
    return m_weakColor;
  }

  /// <summary>
  /// Builds one string containing %KEY% placeholders and passes it to Localizer.Convert once at the
  /// end. Optional lines are added only when their value is positive.
  /// </summary>
  private void SetExpertInfo(ShipBuilding.Modules.Module m){
    m_expertContainer.SetActive(true);

    m_expertIcon.sprite = BehaviourSingleton<Data.ModuleDatabase>.Instance.GetCategorySprite(m.category);

    m_expertModuleName.text = BehaviourSingleton<Localizer>.Instance.Convert(m.moduleName);

    string details = BehaviourSingleton<Localizer>.Instance.Convert( m.description) + "\n\n";

    details += "%HEALTH%: " + m.maxHealth + "\n";
    if(m.armor > 0f)
      details += "%ARMOR%: " + m.armor + "\n";
    if(m.reflect > 0f)
      details += "%REFLECT%: " + Mathf.RoundToInt((1f - m.reflect) * 100) + "%\n";
    if(m.powerUsage > 0f)
      details += "%POWER_USE%: " + m.powerUsage + "\n";
    if(m.mass > 0f)
      details += "%MASS%: " + m.mass + "\n";
    // Engines add a thrust line and a turn value scaled by 10, so a turnSpeed of 1.5 shows as 15.
    var eng = m as ShipBuilding.Modules.Engine;
    if(eng != null){
      details += "%THRUST_POWER%: " + eng.enginePower + "\n";
      details += "%TURN_POWER%:" + (eng.turnSpeed * 10) + "\n";
    }

    // This switch matches the exact category value, unlike the flag test in the simple layout.
    // Support, Engine and System add nothing here.
    switch(m.category){
      case ModuleCategories.Shield:
        var shield = m as ShipBuilding.Modules.ShieldModule;
        details += "%SHIELD_RADIUS%: " + shield.radius + "\n";
        details += "%MAX_REGENERATE%: " + shield.regen + "\n";
        details += "%REGEN_SPEED%: " + shield.regenSpeed + "\n";
        details += "%SHIELD_STRENGTH%: " + shield.absorbAmount + "\n";
        break;
      case ModuleCategories.Ballistic:
      case ModuleCategories.Missile:
      case ModuleCategories.Energy:
        var gun = m as ShipBuilding.Modules.Gun;
        // Missiles show count times per-missile damage, for example 4x25.
        if(m is ShipBuilding.Modules.Missile){
          details += "%DAMAGE%: " + (m as ShipBuilding.Modules.Missile ).missileCount + "x" + (m as ShipBuilding.Modules.Missile).damage + "\n";
        }
        else{
          details += "%DAMAGE%: " + gun.damage + "\n";
        }

        // A burst cycle lasts burstFireCount shots at attackSpeed each, plus burstDelay, and the
        // rate is shots per cycle floored to one decimal: attackSpeed 0.2, 3 shots and delay 1
        // give 3 / 1.6 = 1.875, shown as 1.8. Otherwise the rate is one shot per attackSpeed, so
        // 0.3 gives 3.33, shown as 3.3.
        if(gun.fireMode == ShipBuilding.Modules.Gun.FireMode.Burst){
          float attackSpeed = gun.attackSpeed * gun.burstFireCount + gun.burstDelay;
          float shotsInTime = gun.burstFireCount;
          details += "%FIRE_RATE%: " + Mathf.Floor((shotsInTime / attackSpeed)*10)/10 + " %SHOTS_PER_SECOND%\n";
        }
        else 
          details += "%FIRE_RATE%: " + Mathf.Floor((1/gun.attackSpeed)*10)/10 + " %SHOTS_PER_SECOND%\n";
        // fireCone is doubled for display, so a value of 15 shows as 30°.
        details += "%FIRE_CONE%: " + gun.fireCone*2f + "°\n";
        details += "%RANGE%: " + gun.range + "\n";
        if(m is ShipBuilding.Modules.Laser)
          details += "%LASER_DURATION%: " + (m as ShipBuilding.Modules.Laser).duration + "\n";
        else if(m is ShipBuilding.Modules.Missile){
          var missile = m as ShipBuilding.Modules.Missile;
          details += "%EXPLOSION_RADIUS%: " + missile.missileExplosionRadius + "\n";
        }
        break;
      case ModuleCategories.Power:
        details += "%POWER_GENERATION%:" + m.powerGeneration + "\n";
      break;
      case ModuleCategories.Support: break;
      case ModuleCategories.Engine: break;
      case ModuleCategories.System: break;
    }

    // The explosion on destruction is listed only when both its radius and its damage are
    // positive.
    if(m.explosionRadius > 0f && m.explosionDamage > 0f){
      details += "%EXPLODES_WHEN_DESTROYED%\n%EXPLOSION_DAMAGE%: " + m.explosionDamage + "\n%EXPLOSION_RADIUS%: " + m.explosionRadius + "\n";
    }

    details += "%SIZE%: " + m.GetSize().x + " x " + m.GetSize().y + "\n";

    m_expertData.text = BehaviourSingleton<Localizer>.Instance.Convert(details);

    m_expertContainer.SetActive(true);
  }

	internal void ShowButtons() {
		m_techYes.gameObject.SetActive(true);
	}
}
