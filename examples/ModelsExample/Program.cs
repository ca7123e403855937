// Saves two shelves and a book with a bookmark in a temporary data folder, then prints the rows.
using System;
using System.IO;
using System.Linq;
using RennoTec.Models;

Environment.SetEnvironmentVariable("RENNOTEC_DATA", Directory.CreateTempSubdirectory("rennotec-example").FullName);

await new Shelf("小説").SaveAsync();
await new Shelf("技術書").SaveAsync();

var db = RennoTecEntities.CurrentEntities;
var book = new Book { Identifier = "example-1", Name = "吾輩は猫である", Creator = "夏目漱石", ShelfId = db.Shelf.First().Id, DownloadedAt = DateTime.Now };
db.Bookmark.Add(new Bookmark { Book = book, Index = 3, Title = "第一章", CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now });
await db.SaveChangesAsync();

foreach (var shelf in db.Shelf.ToList())
    Console.WriteLine($"Shelf {shelf.Id}: {shelf.Name} (created {shelf.CreatedAt})");
foreach (var b in db.Book.ToList())
    Console.WriteLine($"Book {b.Id}: {b.Name} / {b.Creator} on shelf {b.ShelfId}");
foreach (var mark in db.Bookmark.ToList())
    Console.WriteLine($"Bookmark {mark.Id}: {mark.Title} at {mark.Index} in {mark.Book.Name}");
Console.WriteLine("data folder: " + RennoTecEntities.DataFolder);
