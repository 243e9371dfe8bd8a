CREATE VIEW SV_ProductWithVat AS
SELECT p.ProductId, p.ClientId, p.Code, p.Name, p.BarCode, p.Vat, p.ProductCategoryId, c.Name AS ProductCategory,
    (SELECT COUNT(*) FROM ProductUnits u WHERE u.ProductId = p.ProductId) AS UnitsCount
FROM Products p
LEFT JOIN ProductCategories c ON c.ProductCategoryId = p.ProductCategoryId
