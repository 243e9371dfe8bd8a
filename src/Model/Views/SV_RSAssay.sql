CREATE VIEW SV_RSAssay AS
SELECT a.RSAssayId, a.ClientId, a.Code, a.ClientBranchId, a.ReleaseDate, FN_ShadowText(a.Notes) AS Notes,
    a.CustomerId, c.Name AS CustomerName, a.SellerId, s.Name AS SellerName,
    a.ProfitRatio, a.TotalProductCost, a.TotalExpenses
FROM RSAssaies a
JOIN Customers c ON c.CustomerId = a.CustomerId
LEFT JOIN Sellers s ON s.SellerId = a.SellerId;
