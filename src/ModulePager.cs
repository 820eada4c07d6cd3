/*
 * Builds a paging stored procedure around a caller-supplied query, with one body each for SQL
 * Server, Oracle and MySQL. Every body replaces a missing or out-of-range page number with 1 and
 * page size with 50, counts all rows of runSql into totalCount, then returns the rows of the
 * requested page. The bodies refer to runSql, searchOrderBy, pagerIndex, pagerSize and totalCount,
 * the names of the attributed properties below. For Oracle, GetSchema adds the backDataRow cursor
 * parameter that carries the page rows.
 */
using BaseLibrary.CDataContext.CAttribute;
using Microsoft.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using System.Data;

namespace BaseLibrary.CDataContext
{
    public class ModulePager : CSqlModule
    {
        #region 重写
        public override string SqlInSqlServer
        {
            get
            {
                // searchOrderBy is placed inside over(), so it must be a complete "order by ..."
                // clause. For page 3 of size 50, the BETWEEN bounds are 101 and 150. The count
                // runs as separate dynamic SQL and writes to the totalCount output.
                return @"
                BEGIN
                    SET NOCOUNT ON;
                    declare @searchsql nvarchar(max)
                    declare @countSql nvarchar(max)
                    if isnull(@pagerIndex,0)<1
                        set @pagerIndex=1
                    if isnull(@pagerSize,0)<=0
                        set @pagerSize=50
                    set @countSql='select @count=count(*) from ('+@runSql+') as t'
                    exec sp_executesql @countSql, N'@count int output',@totalCount output
					                set @searchsql='select * from (select *,row_number() over('+@searchOrderBy+') as rownumber from ('+@runSql+' ) as t) as t1 where rownumber BETWEEN '+cast(((@pagerIndex-1)*@pagerSize+1) as varchar(max))+' and '+cast((@pagerindex*@pagerSize) as varchar(max))
                    exec sp_executesql @searchsql
                    return
                END";
            }
        }
        public override string SqlInOracle
        {
            get
            {
                // No ordering is applied here, so any order must already be in runSql. For page 3
                // of size 50, the inner query keeps rownum up to 150 and the outer query keeps rn
                // from 101. Rows come back through the backDataRow cursor rather than as a plain
                // result set.
                return @"countSql varchar2(2000) :='';
                    searchsql varchar2(2000) :='';
                    BEGIN
	                    if pagerIndex<=0 THEN
		                    pagerIndex:=1;
	                    END if;
	                    if pagerSize<=0 THEN
		                    pagerSize:=50;
	                    END if;
	                    countSql:='select count(*) from ('|| runSql ||')';
	                    searchsql:='select * from (select t1.*,rownum rn from ( '||runSql||') t1 where rownum<='||(pagerIndex*pagerSize)||') where rn>='||((pagerIndex-1)*pagerSize+1);
	                    execute immediate countSql into totalCount;
	                    OPEN backDataRow FOR searchsql;
                    END;";
            }
        }
        public override string SqlInMySql
        {
            get
            {
                // Defaults apply only when a value is null or 0. For page 3 of size 50, this gives
                // "LIMIT 100 , 50". searchOrderBy is appended after runSql, and null becomes
                // empty. The count lands in the session variable @totalCount because the prepared
                // statement writes there, and it is then copied into totalCount.
                return @"
READS SQL DATA
BEGIN
	declare searchSql text;
	declare countSql text;
	if IFNULL(pagerIndex,0)=0 then
		set pagerIndex=1;	
	end if;
	if IFNULL(pagerSize,0)=0 THEN
		set pagerSize=50;
	end if;
    set countSql=concat('select count(*) into @totalCount from (',runSql,') as t');
    set searchSql=concat(  runSql,' ',IFNULL(searchOrderBy,''),' LIMIT ',((PagerIndex-1)*PagerSize),' , ',pagerSize);
    set @countSql=countSql;
    PREPARE backTotalCount from @countSql;
    execute backTotalCount;
    set totalCount=@totalCount;
    set @searchSql=searchSql;
    PREPARE backDataRow from @searchSql;
    execute backDataRow;
END";
            }
        }
        
        internal override SqlModuleAttribute GetSchema()
        {
            SqlModuleAttribute data = base.GetSchema();
            // The Oracle body returns its rows by opening backDataRow, so that name must exist as
            // a RefCursor output parameter.
            if (Provider == SqlSugar.DbType.Oracle)
            {
                data.List_Param.Add(new SqlModuleParamAttribute()
                {
                    Att_DataType_Oracle = OracleDbType.RefCursor,
                    Att_Name = "backDataRow",
                    Att_Direction = System.Data.ParameterDirection.Output
                });
            }
            return data;
        }
        #endregion
        #region 属性
        /// <summary>
        /// 内部sql
        /// </summary>
        [SqlModuleParam(Att_DataType = DbType.String, Att_DataType_SqlServer = SqlDbType.NVarChar, Att_DefultValue = "*", Att_Direction = ParameterDirection.Input, Att_IsInDataBase = true)]
        public string RunSql { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        [SqlModuleParam(Att_DataType = DbType.String, Att_DataType_SqlServer = SqlDbType.NVarChar, Att_Direction = ParameterDirection.Input, Att_IsInDataBase = true)]
        public string SearchOrderBy { get; set; }
        /// <summary>
        /// 当前页码
        /// </summary>
        [SqlModuleParam(Att_DataType = DbType.Int32, Att_DataType_SqlServer = SqlDbType.Int, Att_DefultValue = 1, Att_Direction = ParameterDirection.InputOutput, Att_IsInDataBase = true)]
        public int PagerIndex { get; set; }
        /// <summary>
        /// 每页数据量
        /// </summary>
        [SqlModuleParam(Att_DataType = DbType.Int32, Att_DataType_SqlServer = SqlDbType.Int, Att_DefultValue = 50, Att_Direction = ParameterDirection.InputOutput, Att_IsInDataBase = true)]
        public int PagerSize { get; set; }
        /// <summary>
        /// 总数据量
        /// </summary>
        [SqlModuleParam(Att_DataType =DbType.Int32, Att_DataType_SqlServer = SqlDbType.Int, Att_DefultValue =0, Att_Direction = ParameterDirection.InputOutput, Att_IsInDataBase = true)]
        public int TotalCount { get; set; }
        #endregion
    }
}
