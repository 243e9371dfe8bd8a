CREATE VIEW SV_HandlerPriceLists AS
SELECT p.HandlerPriceListId, p.ClientId, p.Code, p.CreatedDate, p.Notes, FN_ShadowText(p.Notes) AS SearchNotes,
    p.SupplierId, s.Code AS SupplierCode, s.Name AS SupplierName, s.Position,
    s.SupplierCompanyId, c.Name AS SupplierCompanyName
FROM HandlerPriceLists p
JOIN Suppliers s ON s.SupplierId = p.SupplierId
LEFT JOIN SupplierCompanies c ON c.SupplierCompanyId = s.SupplierCompanyId;
