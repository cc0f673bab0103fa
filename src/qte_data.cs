// qte_data and fld_efect_list: the battle QTE and special-skill effect types. gameSystem.btl_target.cs
// names them (using aliases) and uses nothing of them, so they hold no members.
public class qte_data
{
	public enum killer_wait_type { }
	public class QTE_DATA { }
}

public class fld_efect_list
{
	public enum SPECIAL_SKILL_EFFECT { }
}
