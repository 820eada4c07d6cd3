// The library's example: a SQLite file in a temp folder, one table, one view and one upgrade step.
using System;
using System.IO;
using System.Linq;
using BaseLibrary.CDataContext;
using BaseLibrary.CDataContext.CAttribute;
using SqlSugar;

// Each run gets its own file name from a new Guid in N format (32 hex digits, no hyphens), so runs
// don't reuse a database; File.Delete at the end runs only after the using block has disposed the
// context.
string file = Path.Combine(Path.GetTempPath(), "backend-example-" + Guid.NewGuid().ToString("N") + ".db");
using (var dc = new ShopContext(file))
{
    dc.CheckAllSchema();

    dc.Save(new[] { new Person { Name = "Ann", Age = 31 }, new Person { Name = "Bob", Age = 12 }, new Person { Name = "Cid", Age = 25 } });
    Person bob = dc.Person.FirstOrDefault(c => c.Name == "Bob");
    bob.Age = 13;
    dc.Save(bob);
    Person cid = dc.Person.FirstOrDefault(c => c.Name == "Cid");
    cid.Delete();
    dc.Save(cid);

    Console.WriteLine("Saved and queried (Age > 10, by name):");
    foreach (Person p in dc.Person.Where(c => c.Age > 10).OrderBy(c => c.Name).ToList())
    {
        Console.WriteLine($"  {p.Id} {p.Name} {p.Age}");
    }
    var page = dc.Person.GetQuery().OrderBy(c => c.Id).Pager(1, 2);
    Console.WriteLine($"Page 1 of {page.TotalCount} rows: {string.Join(", ", page.Rows.Select(c => c.Name))}");
    Console.WriteLine("View Adult:");
    foreach (Adult a in dc.Adult.GetData())
    {
        Console.WriteLine($"  {a.Id} {a.Name}");
    }
}
File.Delete(file);

public class Person : CEntity
{
    [DataColumnAttirbute(IsPrimaryKey = true, IsIdentity = true)]
    public int Id { get; set; }

    [DataColumnAttirbute(Att_DataLength = 50)]
    public string Name { get; set; }

    public int Age { get; set; }
}

public class Adult : CViewEnitity
{
    public int Id { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Of the rows saved above, Ann at 31 meets Age &gt;= 18 and Bob at 13 does not, so the view
    /// lists Ann but not Bob.
    /// </summary>
    public override string Select_Sql() => "select Id, Name from Person where Age >= 18";
}

public class ShopContext : DataContext
{
    public CTable<Person> Person = new CTable<Person>();
    public CView<Adult> Adult = new CView<Adult>();

    /// <summary>
    /// The connection string is the SQLite Data Source keyword followed by the temp file path built
    /// at the top.
    /// </summary>
    public ShopContext(string file) : base(DbType.Sqlite, "Data Source=" + file)
    {
    }

    /// <summary>Version 1 adds the founder once.</summary>
    public override void UpdateVersion()
    {
        // The founder's age of 40 also meets the Adult view's Age >= 18 condition.
        List_Update_Sql.Add(1, new VersionSql("insert into Person(Name, Age) values('Founder', 40)"));
    }
}
