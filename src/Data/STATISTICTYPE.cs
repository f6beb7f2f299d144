namespace SuperMap.RealEstate.Data
{
    /// <summary>
    /// 服务区统计类型 (T_SERVERPART.STATISTIC_TYPE)
    /// </summary>
    public enum STATISTICTYPE
    {
        质检部门 = 4000
    }
}
