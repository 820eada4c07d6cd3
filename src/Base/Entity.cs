/*
 * Provides base types for row objects that move column values by reflection, and for in-memory
 * tables that save through a shared DataContext. Entity reads and writes properties by name and
 * converts incoming values to each property's type. CopyFrom, CopyTo and ReLoad walk the column
 * list that a subclass returns from GetSchema, so they need that override. DC is handed between
 * entities when they are copied, and it supplies logging, queries and the folder for local
 * attribute files. Table<T> keeps entities in List_Values, locks the list for adds and saves, and
 * drops rows marked Deleted after a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.ClassLibrary;
using BaseLibrary.CDataContext.ConnectionSetting;
using SqlSugar;
using System.Linq.Expressions;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;
namespace BaseLibrary.CDataContext.Base
{
    public class Entity
    {
        /// <summary>
        /// CopyFrom sets this to false. While it is true, CopyFrom still copies read-only columns
        /// into this entity, and CopyTo copies them into a target that has it set.
        /// </summary>
        public bool IsInitialValue = true;
        protected string _attDir="";
        /// <summary>
        /// Folder for the .local files used by Local_Att_Get and Local_Att_Set; it is null when no
        /// DataContext is attached.
        /// </summary>
        protected string Att_Dir
        {
            get
            {
                return DC?.Local_Set_Path;
            }
        }
        internal DataContext DC;
        /// <summary>
        /// Returns null when no DataContext is attached and also when the attached one is not a T.
        /// </summary>
        public T GetDataContext<T>() where T : DataContext
        {
            if (DC == null)
            {
                return null;
            }
            return DC as T;
        }
        //获取表结构
        public virtual DataTableViewBaseAttribute GetSchema()
        {
            return null;
        }
       
        /// <summary>
        /// Reads a public property by its exact, case-sensitive name; an unknown name returns null,
        /// the same result as a property whose value is null.
        /// </summary>
        internal object GetValue(string columnName)
        {
            PropertyInfo _PropertyInfo = this.GetType().GetProperty(columnName);
            if (_PropertyInfo == null)
            {
                return null;
            }
            return _PropertyInfo.GetValue(this, null);
        }
        /// <summary>
        /// Writes a public property by name, converting non-null values first. An unknown name is
        /// ignored. Conversion or assignment errors go to DC.Log when DC and its Log exist, and are
        /// dropped otherwise.
        /// </summary>
        public void SetValue(string columnName, object value)
        {
            PropertyInfo _PropertyInfo = this.GetType().GetProperty(columnName);
            if (_PropertyInfo == null)
            {
                return;
            }

            try
            {
                Type _type = _PropertyInfo .PropertyType;
                if (value != null)
                {
                    // Unwraps Nullable<T> so the switch sees the underlying type; for an int?
                    // property, _type becomes Int32 and the Int32 case converts the value.
                    if (_type.IsGenericType && _type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                    {
                        _type = _type.GetGenericArguments().FirstOrDefault();
                    }
                    // Types that match no case fall to default, where only enums are parsed; any
                    // other value is assigned as given.
                    switch (_type.Name.GetValue<TypeCode>())
                    {
                        case TypeCode.Int32:
                            value = value.ToInt();
                            break;
                        case TypeCode.Boolean:
                            value = value.ToBool();
                            break;
                        case TypeCode.Int16:
                            value = value.ToShort();
                            break;
                        case TypeCode.Int64:
                            value = value.ToLong();
                            break;
                        case TypeCode.Byte:
                            value = value.ToByte();
                            break;
                        case TypeCode.Decimal:
                            value = Convert.ToDecimal(value);
                            break;
                        case TypeCode.DateTime:
                            value = value.ToDateTime(new DateTime(2000, 1, 1));
                            break;
                        default:
                            if (_type.IsEnum)
                            {
                                try
                                {
                                    // If the parse fails, it is logged here and value stays
                                    // unconverted, so the assignment below then throws and is
                                    // logged by the outer catch.
                                    value = Enum.Parse(_type, value.ToString());
                                }
                                catch (Exception _e)
                                {
                                    DC?.Log?.Write(_e);
                                }
                            }
                            break;
                    }
                }
                if (_type.IsGenericType && _type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)) && value != null)
                {
                    _PropertyInfo.SetValue(this, Convert.ChangeType(value, new NullableConverter(_type).UnderlyingType), null);
                }
                else
                {
                    _PropertyInfo.SetValue(this, value, null);
                }
            }
            catch (Exception ee)
            {
                DC?.Log?.Write(ee);
            }

        }
        //复制
        public void CopyFrom(Entity entity, bool copy_AutoIncrement = false)
        {
            // Whichever side has a DataContext lends it to the other before copying, so if exactly
            // one had a context, both share it afterwards.
            if (DC == null)
            {
                DC = entity.DC;
            }
            if (entity.DC == null)
            {
                entity.DC = DC;
            }
            foreach (ColumnAttribute column in GetSchema().ListColumns)
            {
                if (!column.Att_IsInDataBase)
                {
                    continue;
                }
                // Skips read-only columns once this entity is no longer initial, and identity
                // columns unless copy_AutoIncrement is true. A fresh entity's first CopyFrom
                // therefore takes read-only values, while later calls keep its own.
                if (column is DataColumnAttirbute && 
                    ((!IsInitialValue && ( column as DataColumnAttirbute).Att_ReadOnly)||(!copy_AutoIncrement &&( column as DataColumnAttirbute).IsIdentity)))
                {
                    continue;
                }
                // Columns whose property is missing on either side are skipped rather than written
                // as null.
                if (this.GetType().GetProperty(column.Att_Column) == null || entity.GetType().GetProperty(column.Att_Column) == null)
                {
                    continue;
                }
                this.SetValue(column.Att_Column, entity.GetValue(column.Att_Column));
            }
            // Marks the entity as filled, which turns on the read-only skip for later copies into
            // it.
            IsInitialValue = false;
        }
        //复制
        public void CopyTo(Entity entity, bool copy_AutoIncrement = false)
        {
            if (DC == null)
            {
                DC = entity.DC;
            }
            if (entity.DC == null)
            {
                entity.DC = DC;
            }
            foreach (ColumnAttribute column in GetSchema().ListColumns)
            {
                if (!column.Att_IsInDataBase)
                {
                    continue;
                }
                // Uses the same filters as CopyFrom, but the read-only rule reads the target's
                // IsInitialValue, and CopyTo never clears that flag.
                if (column is DataColumnAttirbute &&
                    ((!entity.IsInitialValue && (column as DataColumnAttirbute).Att_ReadOnly) || (!copy_AutoIncrement && (column as DataColumnAttirbute).IsIdentity)))
                {
                    continue;
                }
                if (this.GetType().GetProperty(column.Att_Column) == null || entity.GetType().GetProperty(column.Att_Column) == null)
                {
                    continue;
                }
                entity.SetValue(column.Att_Column, this.GetValue(column.Att_Column));

            }
        }
        //克隆
        public Entity Clone()
        {
            // Needs a public parameterless constructor on the runtime type, which is found by its
            // full name in that type's own assembly. Identity columns are not copied, because
            // CopyFrom runs with its default copy_AutoIncrement.
            Entity clone = Assembly.GetAssembly(this.GetType()).CreateInstance(this.GetType().FullName) as Entity;
            clone.CopyFrom(this);
            clone.DC = DC;
            return clone;
        }
        #region Reload
        /// <summary>
        /// Loads the row with this entity's primary key value again; throws if no key is declared.
        /// </summary>
        public void ReLoad()
        {
            // Does nothing when there is no DataContext or its ConnTest is false, so the call
            // returns without any sign that no reload took place.
            if (DC != null && DC.ConnTest)
            {
                DataTableViewBaseAttribute schema = GetSchema();
                //查询主键
                DataColumnAttirbute keyColumn = schema.ListColumns.OfType<DataColumnAttirbute>().FirstOrDefault(c => c.IsPrimaryKey);
                if (keyColumn == null)
                {
                    throw new Exception(schema.Att_Name + "无主键,暂时不支持Reload");
                }
                // The doubled braces leave a literal {0} in the SQL for GetList to fill with the
                // key value. Take(1) means only the first row is applied, and an empty result
                // leaves the entity unchanged.
                foreach (var row in DC.GetList($"select * from {schema.Att_Name} where {keyColumn.Att_DataSourceColumnName}={{0}}", GetValue(keyColumn.Att_Column)).Take(1))
                {
                    foreach (ColumnAttribute column in schema.ListColumns)
                    {
                        // Cells are matched to columns by data source column name, ignoring case.
                        // A missing cell gives a default pair whose Key is null, and that column
                        // keeps its current value.
                        var cell = row.FirstOrDefault(c => c.Key.ToLower() == column.Att_DataSourceColumnName.ToLower());
                        if (cell.Key != null)
                        {
                            SetValue(column.Att_Column, cell.Value);
                        }
                    }
                    (this as CEntity)?.SetChanged();
                }
            }
        }
        #endregion

        protected LocalTable Local_Att_Get(string TableName)
        {
            // The path is Att_Dir plus TableName.local. With no DataContext, Att_Dir is null and
            // Path.Combine throws ArgumentNullException.
            string _sFile = Path.Combine(Att_Dir, string.Format("{0}.local", TableName));
            if (File.Exists(_sFile))
            {
                try
                {
                    // An unreadable or malformed file is treated like a missing one and yields
                    // null.
                    return JsonConvert.DeserializeObject(File.ReadAllText(_sFile), typeof(LocalTable)) as LocalTable;
                }
                catch (Exception)
                {

                }
            }
            return null;
        }
        protected void Local_Att_Set(string TableName,LocalTable value)
        {
            // Writes only when Config.ReWrite is set; otherwise the call does nothing and
            // Local_Att_Get keeps reading the old file.
            if (Config.ReWrite)
            {
                if (!Directory.Exists(Att_Dir))
                {
                    Directory.CreateDirectory(Att_Dir);
                }
                // Overwrites the same file that Local_Att_Get reads, storing the whole LocalTable
                // as JSON.
                File.WriteAllText(Path.Combine(Att_Dir, string.Format("{0}.local", TableName)), JsonConvert.SerializeObject(value));
            }
        }

    }
    public class Table<T> : TableView<T>, ITable<T> where T : Entity, new()
    {
        public Table() : base()
        {
        }
        public Table(DataContext dc) : base(dc)
        {
        }
        /// <summary>
        /// Each read returns a new SqlSugar builder from DC.Conn; nothing is kept between calls.
        /// </summary>
        public IDeleteable<T> Query_Delete
        {
            get
            {
                return DC.Conn.Deleteable<T>();
            }
        }
        public IUpdateable<T> Query_Update
        {
            get
            {
                return DC.Conn.Updateable<T>();
            }
        }
        //添加并直接保存
        public void AddAndSave(T entity)
        {
            // The lock covers only the membership check and the add. An entity already present, by
            // IndexOf equality, is not added twice, and DC.Save runs outside the lock.
            lock (List_Values)
            {
                if (List_Values.IndexOf(entity) < 0)
                {
                    List_Values.Add(entity);
                }
            }
            DC.Save(entity as CEntity);
        }

        public void Truncate()
        {
            // SQLite has no TRUNCATE: it empties the table through its Clear.
            if (this.DC.connConfig.DbType == SqlSugar.DbType.Sqlite)
            {
                this.DC.ISource.Clear<T>(null);
                return;
            }
            // Other database types run truncate table on the schema name.
            this.DC.RunSql(string.Format("truncate table {0}", GetSchema().Att_Name));
        }
        //按查询删除
        public int Delete()
        {
            return new Queryable<T>(DC, this).Delete();
        }
        //保存
        public void Save()
        {
            if (List_Values == null)
            {
                return;
            }
            // Holding the lock keeps AddAndSave out while the list is saved and pruned.
            lock (List_Values)
            {
                DC.Save(List_Values.Select(c => c as CEntity).ToList());
                // ToArray takes a snapshot, so Deleted entities can be removed from List_Values
                // without changing the sequence being enumerated.
                foreach (CEntity _cEntity in List_Values.Select(c => c as CEntity).Where(c => c.GetStatu() == EEntityStatus.Deleted).ToArray())
                {
                    List_Values.Remove(_cEntity as T);
                }
            }
        }
    }
}
