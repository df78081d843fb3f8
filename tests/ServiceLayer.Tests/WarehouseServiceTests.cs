/*
 * Checks the warehouse section service against a small tree built by Seed: Store holds Room, which
 * holds Shelf, and Store also holds the hidden section Hidden, which holds Deep. Each test seeds
 * its own tree and reads the ids assigned on save. It then asserts on visibility, child and
 * ancestor lists, combo box titles, breadcrumbs, the nested filter tree and generated item codes.
 */
using Domain.Warehouse;

namespace ServiceLayer.Tests;

public class WarehouseServiceTests(SiteFixture site) : SiteTest(site)
{
    /// <summary>
    /// Seed fills these fields, so a test must call it before using them.
    /// </summary>
    private WarehouseSection _store, _room, _shelf, _hidden, _deep;

    private IWarehouseService Seed()
    {
        _store = new WarehouseSection { Title = "Store", SpecialCode = "S", Show = true };
        _room = new WarehouseSection { Title = "Room", SpecialCode = "R", Show = true, Parent = _store };
        _shelf = new WarehouseSection { Title = "Shelf", SpecialCode = "H", Show = true, Parent = _room };
        _hidden = new WarehouseSection { Title = "Hidden", SpecialCode = "X", Show = false, Parent = _store };
        _deep = new WarehouseSection { Title = "Deep", SpecialCode = "D", Show = true, Parent = _hidden };
        // Adding only the two leaves is enough, because their Parent chains bring every ancestor
        // into the same save.
        Db.AddRange(_shelf, _deep);
        Db.SaveChanges();
        return Get<IWarehouseService>();
    }

    [Fact]
    public void HiddenAncestorHidesBranchAndChildrenSkipHiddenSubtree()
    {
        var warehouse = Seed();

        // Deep is hidden through its hidden parent, while an id with no row, Deep's id times 1000,
        // still counts as shown.
        Assert.True(warehouse.ShowWarehouseSection(_shelf.Id));
        Assert.False(warehouse.ShowWarehouseSection(_deep.Id));
        Assert.True(warehouse.ShowWarehouseSection(_deep.Id * 1000));
        // Children are gathered recursively but skip hidden sections, so Store yields Room and
        // Shelf only, and id 0 yields nothing. The parent list keeps the seeded Shelf and appends
        // each ancestor up to the root.
        Assert.Equal([_room.Id, _shelf.Id], warehouse.WarehouseSectionChildren(_store.Id, []));
        Assert.Empty(warehouse.WarehouseSectionChildren(0, []));
        Assert.Equal([_shelf.Id, _room.Id, _store.Id], warehouse.WarehouseSectionParentId(_shelf.Id, [_shelf.Id]));
    }

    [Fact]
    public void ComboBoxLeavesOutSectionAndItsSubtreeAndTitlesRunFromRoot()
    {
        var warehouse = Seed();

        // For Room, the box omits Room and its descendant Shelf, titles each remaining section
        // with its path from the root, and sorts by title.
        var box = warehouse.WarehouseSectionComboBox(_room.Id);

        Assert.Equal("Store>Hidden>Deep", box.Single(c => c.Id == _deep.Id).Title.Replace(" ", ""));
        Assert.Equal("Store", box.Single(c => c.Id == _store.Id).Title);
        Assert.DoesNotContain(box, c => c.Id == _room.Id || c.Id == _shelf.Id);
        Assert.Equal(box.Select(c => c.Title).Order(), box.Select(c => c.Title));
        // Leaving out Store or Hidden removes each one's whole subtree as well.
        Assert.DoesNotContain(warehouse.WarehouseSectionComboBox(_store.Id), c => c.Id == _hidden.Id || c.Id == _deep.Id);
        Assert.DoesNotContain(warehouse.WarehouseSectionComboBox(_hidden.Id), c => c.Id == _deep.Id);
    }

    [Fact]
    public void BreadcrumbAndPathTitleRunFromRootToSection()
    {
        var warehouse = Seed();

        var crumbs = warehouse.WarehouseSectionTitleList(_shelf.Id, []);

        Assert.Equal(["Store", "Room", "Shelf"], crumbs.Select(c => c.Title));
        Assert.Equal(["store", "room", "shelf"], crumbs.Select(c => c.TitleLink));
        // TitleLink is the lowercased title. The path title keeps this exact spacing around each >
        // separator.
        Assert.Equal(" Store >  Room  >  Shelf ", warehouse.WarehouseSectionTitle(_shelf.Id, ""));
    }

    [Fact]
    public void FilterTreeNestsChildrenAndMarksPickedSections()
    {
        var warehouse = Seed();

        // Only Shelf, named in the third argument, comes back with Filter set. Deep is absent from
        // the second list, so Hidden ends up with no children.
        var tree = warehouse.FillWarehouseSection([], [_store.Id, _room.Id, _shelf.Id, _hidden.Id], [_shelf.Id], [_store], []);

        var store = Assert.Single(tree);
        Assert.Equal(["Hidden", "Room"], store.Section.Select(c => c.Title).Order());
        var shelf = Assert.Single(store.Section.Single(c => c.Title == "Room").Section);
        Assert.True(shelf.Filter);
        Assert.False(store.Filter);
        Assert.Empty(store.Section.Single(c => c.Title == "Hidden").Section);
    }

    [Fact]
    public void CodesJoinSupplierSectionsAndLocalCode()
    {
        var warehouse = Seed();
        var party = new ContractingParty { ContractingPartyCompanyId = "C7" };
        Db.Add(party);
        Db.SaveChanges();
        // This code is the full code that owner C7 on Shelf with local code 001 would produce.
        var taken = new Warehouse { Code = "C7SRH001" };
        var item = new Warehouse { Code = "002", WarehouseSectionId = _shelf.Id, OwnerContractingPartyId = party.Id };
        var detailsIn = new WarehouseInItemDetails { WarehouseInItem = new WarehouseInItem { WarehouseIn = new WarehouseIn(), Warehouse = item } };
        var detailsOut = new WarehouseOutItemDetails { WarehouseOutItem = new WarehouseOutItem { WarehouseOut = new WarehouseOut(), Warehouse = item } };
        Db.AddRange(taken, detailsIn, detailsOut);
        Db.SaveChanges();

        // The section code joins the special codes from the root down: S, R, H. A full code
        // prefixes the owner's company id when one is given, giving C7 + SRH + 001, and without an
        // owner Room gives SR + 9.
        Assert.Equal("SRH", warehouse.GenerateSpecialCodeSection(_shelf.Id));
        Assert.Equal("C7SRH001", warehouse.GenerateCodeComplete(_shelf.Id, party.Id, "001"));
        Assert.Equal("SR9", warehouse.GenerateCodeComplete(_room.Id, null, "9"));
        // CheekCode is false only when the full code is taken by another item. Passing taken's own
        // id, or omitting the owner so the code becomes SRH001, makes it true.
        Assert.False(warehouse.CheekCode("001", party.Id, _shelf.Id, 0));
        Assert.True(warehouse.CheekCode("001", party.Id, _shelf.Id, taken.Id));
        Assert.True(warehouse.CheekCode("001", null, _shelf.Id, 0));
        // Interception codes append the details row id to the item's full code, C7SRH002.
        Assert.Equal("C7SRH002" + detailsIn.Id, warehouse.GenerateInterceptionCodeIn(detailsIn.Id));
        Assert.Equal("C7SRH002" + detailsOut.Id, warehouse.GenerateInterceptionCodeOut(detailsOut.Id));
    }
}
