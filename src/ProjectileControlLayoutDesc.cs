/*
 * Spawns a grid of ProjectileControl prefabs beside this object and hands them back through the
 * array argument. InstantiateProjectileControls computes a starting X for the chosen alignment and
 * scales size and spacing by a device multiplier for the map and battle modes. It then places each
 * control by column and row in this object's parent space. Controls get base initialisation and
 * their ControlMode here; the caller supplies their data.
 */
using UnityEngine;

public class ProjectileControlLayoutDesc : MonoBehaviour
{
    public enum AlignTypeEnum
    {
        LEFT_TO_RIGHT,
        CENTER
    }
    public AlignTypeEnum alignType = AlignTypeEnum.LEFT_TO_RIGHT;

    public int controlsCount = 1;
    public int columnsCount = 1;
    public int countInColumn = 5;
    public float horizontalSpacing = 220f;
    public float verticalSpacing = 220f;
    public float controlScale = 1f;
	
	public ProjectileControl.ProjectileControlMode projectilesControlType = ProjectileControl.ProjectileControlMode.AMMO_STORAGE;

	void Start ()
    {
	}

    public void InstantiateProjectileControls(ref GameObject[] ProjectilesTab)
    {
        // Replaces the caller's array with a new one of controlsCount entries, so its previous
        // contents are not reused.
        ProjectilesTab = new GameObject[controlsCount];

        float AlignedLocalPositionX = 0;

        switch(alignType)
        {
            case AlignTypeEnum.CENTER:
                {
                    // CENTER shifts the first column left by half the row width. Three columns at
                    // spacing 220 give -220, which places the columns at -220, 0 and 220.
                    AlignedLocalPositionX = (horizontalSpacing * (columnsCount - 1)) / -2f;
                }
                break;
            case AlignTypeEnum.LEFT_TO_RIGHT:
                {
                    AlignedLocalPositionX = 0f;
                }
                break;
        }
        

        float finalControlScale = controlScale;
        float finalHorizontalSpacing = horizontalSpacing;

        // For map and battle controls, the size, the horizontal spacing and the CENTER offset are
        // scaled by ProjectileControlScaleMultiplier, but the vertical spacing is not.
        if(this.projectilesControlType == ProjectileControl.ProjectileControlMode.MAP_AND_SCOUT || this.projectilesControlType == ProjectileControl.ProjectileControlMode.BATTLE_SCENE_PROJECTILE_BUTTON)
        {
            finalControlScale = controlScale * Singleton.DataManager.DeviceConfigManager.Data.ProjectileControlScaleMultiplier;
            finalHorizontalSpacing = horizontalSpacing * Singleton.DataManager.DeviceConfigManager.Data.ProjectileControlScaleMultiplier;
            AlignedLocalPositionX = AlignedLocalPositionX * Singleton.DataManager.DeviceConfigManager.Data.ProjectileControlScaleMultiplier;
        }


        for (int i = 0; i < controlsCount; i++)
        {
            GameObject NewProjectileControl = Instantiate(Resources.Load("Prefabs/GUI/Controls/ProjectileControl")) as GameObject;

            // The controls share this object's parent, so their local positions are measured from
            // the same origin as this object's own localPosition.
            NewProjectileControl.transform.parent = this.transform.parent;
            NewProjectileControl.transform.localScale = new Vector3(finalControlScale, finalControlScale, 1f);
            NewProjectileControl.name = "ProjectileControl" + i.ToString();

            BaseControlContainer.StaticAddControlToParent(NewProjectileControl.GetComponent<BaseControl>());
            // InitControl(false) runs before ControlMode is set, which is harmless because no
            // projectile data is attached yet.
            NewProjectileControl.GetComponent<BaseControl>().InitControl(false);
			NewProjectileControl.GetComponent<ComponentRenderPriorityOffset>().SetRenderQueueValue();
            NewProjectileControl.GetComponent<ProjectileControl>().ControlMode = projectilesControlType;

            // Index i fills each row left to right. With 3 columns, i = 4 lands in column 1, row
            // 1, at base X + 220 and base Y - 220 for the default spacing.
            float posX = AlignedLocalPositionX + this.transform.localPosition.x + finalHorizontalSpacing * (i % columnsCount);
            float posY = this.transform.localPosition.y - verticalSpacing * Mathf.Floor(i / columnsCount);

            if (this.projectilesControlType == ProjectileControl.ProjectileControlMode.MAP_AND_SCOUT || this.projectilesControlType == ProjectileControl.ProjectileControlMode.BATTLE_SCENE_PROJECTILE_BUTTON)
            {
                // The device offset is added after the grid position, in the same two modes that
                // get scaled.
                posX = posX + Singleton.DataManager.DeviceConfigManager.Data.ProjectileControlOffset.x;
                posY = posY + Singleton.DataManager.DeviceConfigManager.Data.ProjectileControlOffset.y;
            }

            Usefull.SetLocalPosition(NewProjectileControl, posX, posY);

            ProjectilesTab[i] = NewProjectileControl;
        }
    }
}
